/*
 * Extends CheckoutModel with change notices, two row commands and derived display values for
 * checkout list cells. The commands broadcast this instance through MessagingCenter. A page reacts
 * by subscribing to the message name with CheckoutOutViewModel as the sender type. The BookmarkID
 * setter keeps its value in the model and announces the favourite icon.
 */
using Cabinet.Portable.Models;
using System.Windows.Input;
using Xamarin.Forms;

namespace IxbeLio.ViewModels
{
    /// <summary>
    /// A document the current user has checked out, as the checkout list cells show it.
    /// </summary>
    public class CheckoutOutViewModel : CheckoutModel, System.ComponentModel.INotifyPropertyChanged
    {
        public CheckoutOutViewModel()
        {
            // No handler can be attached yet, so this notice reaches no one and only sets the
            // field.
            TheCellsBackGroundColor = Color.Transparent;
            //
            ShowItemInformationCommand = new Command<CheckoutOutViewModel>((CheckoutVWMdl) => {
                // The command parameter is ignored; the message always carries this instance as
                // its sender.
                MessagingCenter.Send<CheckoutOutViewModel>(this, "ShowItemInformation");
            });
            //
            ShowItemMenuCommand = new Command<CheckoutOutViewModel>((CheckoutVWMdl) => {
                MessagingCenter.Send<CheckoutOutViewModel>(this, "ShowItemMenu");
            });
        }
        ~CheckoutOutViewModel()
        {
            ShowItemInformationCommand = null;
            ShowItemMenuCommand = null;
        }

        public ICommand ShowItemInformationCommand { get; protected set; }
        public ICommand ShowItemMenuCommand { get; protected set; }
        //Properties
        private Color _TheCellsBackGroundColor;
        public Color TheCellsBackGroundColor
        {
            get { return _TheCellsBackGroundColor; }
            set { _TheCellsBackGroundColor = value; NotifyPropertyChanged(); }
        }
        /// <summary>
        /// These are plain auto-properties with no notices, so a change made after a cell has bound
        /// is not shown.
        /// </summary>
        public string RightSwipeLabel { get; set; }
        public string LeftSwipeLabel { get; set; }
        /// <summary>
        /// Delegates to DocumentViewModel.GetImageIconForExtension. No notice is raised for this
        /// property when ExtensionName changes.
        /// </summary>
        public string DisplayIcon
        {
            get { return DocumentViewModel.GetImageIconForExtension(ExtensionName); }
        }
        public string GetFavoriteImage
        {
            get
            {
                // Zero or a negative bookmark id means no favourite icon.
                if (BookmarkID > 0) { return "favorite.png"; } else { return null; }
            }
        }
        /// <summary>
        /// Every item of this list is checked out by the signed-in user.
        /// </summary>
        public string GetFromUsername
        {
            get { return App.CabinetUserName; }
        }
        public string GetStatus
        {
            get { return "Checked Out"; }
        }
        //BookmarkID
        public new int BookmarkID
        {
            get { return base.BookmarkID; }
            set
            {
                // new hides the base property rather than overriding it. A set made through a
                // CheckoutModel reference skips this setter and raises no notice.
                base.BookmarkID = value;
                // Only GetFavoriteImage is announced, not BookmarkID itself.
                NotifyPropertyChanged(nameof(CheckoutOutViewModel.GetFavoriteImage));
            }
        }

        //All the Property Changed Stuff and Needed Methods
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when no name is passed.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
