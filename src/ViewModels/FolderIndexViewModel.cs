using System.Collections.Generic;
using Cabinet.Portable.Models;
using Cabinet.Portable.Models.FolderIndexingSupportModel;
using Xamarin.Forms;

namespace IxbeLio.ViewModels
{
    /// <summary>
    /// One index of a folder as the add/edit folder page edits it. Value notifies, so a value
    /// chosen in the pick list shows in the text box at once.
    /// </summary>
    public class FolderIndexViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { _Name = value; NotifyPropertyChanged(); }
        }

        private string _Value;
        public string Value
        {
            get { return _Value; }
            set { _Value = value; NotifyPropertyChanged(); }
        }

        public bool IsNew { get; set; }
        /// <summary>
        /// The cabinet's index definition: IndexID, TypeID and ListType.
        /// </summary>
        public IndiciesModel IndexModel { get; set; }
        /// <summary>
        /// True when the cabinet lets its index display be overridden, which also opens the unique
        /// index of an existing folder to editing.
        /// </summary>
        public bool IsIndexDisplayOverridden { get; set; }
        public List<string> PickListItemsAsString { get; set; }
        public IndexPickListItemModel[] PickListItems { get; set; }

        private bool _IsUniqueIndex;
        public bool IsUniqueIndex
        {
            get { return _IsUniqueIndex; }
            set
            {
                _IsUniqueIndex = value;
                NotifyPropertyChanged(nameof(FolderIndexViewModel.TextColor));
                NotifyPropertyChanged(nameof(FolderIndexViewModel.IsTheIndexEnabled));
            }
        }

        /// <summary>
        /// The unique index of an existing folder identifies it, so it stays read-only unless the
        /// cabinet's index display is overridden.
        /// </summary>
        public bool IsTheIndexEnabled
        {
            get { return IsNew || !IsUniqueIndex || IsIndexDisplayOverridden; }
        }

        /// <summary>
        /// The unique index is required and shows its name in red.
        /// </summary>
        public Color TextColor
        {
            get { return IsUniqueIndex ? Color.Red : Color.Default; }
        }

        /// <summary>
        /// A hint of the expected input, by the index's TypeID.
        /// </summary>
        public string IndexSample
        {
            get
            {
                switch (IndexModel?.TypeID)
                {
                    case (int)FieldType.Numeric:
                        return "0";
                    case (int)FieldType.Double:
                        return "0.0";
                    case (int)FieldType.Amount:
                        return "0.00";
                    default:
                        return "";
                }
            }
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
