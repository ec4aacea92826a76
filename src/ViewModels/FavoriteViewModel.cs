using Cabinet.Portable.Models;
using System.Windows.Input;
using Xamarin.Forms;

namespace IxbeLio.ViewModels
{
    /// <summary>
    /// Adds change notices to the favorite model so the favorites list cells can bind to the
    /// names and icons below. A favorite with DocumentID 0 is a folder favorite.
    /// </summary>
    public class FavoriteViewModel : FavoriteModel, System.ComponentModel.INotifyPropertyChanged
    {
        public enum FavoriteType
        {
            Folder,
            Document
        }

        public FavoriteViewModel()
        {
            TheCellsBackGroundColor = Color.Transparent;
            //
            ShowItemInformationCommand = new Command<FavoriteViewModel>((FavoriteVWMdl) => {
                MessagingCenter.Send<FavoriteViewModel>(this, "ShowItemInformation");
            });
            //
            ShowItemMenuCommand = new Command<FavoriteViewModel>((FavoriteVWMdl) => {
                MessagingCenter.Send<FavoriteViewModel>(this, "ShowItemMenu");
            });
        }
        ~FavoriteViewModel()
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
        public FavoriteViewModel.FavoriteType TypeOfFavorite
        {
            get { return DocumentID == 0 ? FavoriteViewModel.FavoriteType.Folder : FavoriteViewModel.FavoriteType.Document; }
        }
        /// <summary>
        /// A folder shows its default folder name and a document its title; either falls back to
        /// the favorite's Name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                string _Name = TypeOfFavorite == FavoriteViewModel.FavoriteType.Folder ? DefaultFolderName : DocumentTitle;
                return string.IsNullOrWhiteSpace(_Name) ? Name : _Name;
            }
        }
        public string DisplayName2
        {
            get { return Label; }
        }
        /// <summary>
        /// Write-only: a folder renamed elsewhere gets its new default folder name shown here.
        /// </summary>
        public string SetDefaultFolderName
        {
            set
            {
                DefaultFolderName = value;
                NotifyPropertyChanged(nameof(FavoriteViewModel.DisplayName));
            }
        }
        public string DisplayIcon
        {
            get
            {
                if (TypeOfFavorite == FavoriteViewModel.FavoriteType.Folder) { return "folder.png"; }
                return DocumentViewModel.GetImageIconForExtension(Extension);
            }
        }
        public string GetFavoriteImage
        {
            get
            {
                // Zero or a negative id means no favourite icon.
                if (ID > 0) { return "favorite.png"; } else { return null; }
            }
        }
        public string GetStatusImage
        {
            get { return DocumentViewModel.GetStatusImage(StatusID); }
        }
        //StatusID
        public new int StatusID
        {
            get { return base.StatusID; }
            set
            {
                base.StatusID = value;
                NotifyPropertyChanged(nameof(FavoriteViewModel.GetStatusImage));
            }
        }
        public new int StatusUserID
        {
            get { return base.StatusUserID; }
            set { base.StatusUserID = value; NotifyPropertyChanged(); }
        }
        public new string StatusUserName
        {
            get { return base.StatusUserName; }
            set { base.StatusUserName = value; NotifyPropertyChanged(); }
        }

        //All the Property Changed Stuff and Needed Methods
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
