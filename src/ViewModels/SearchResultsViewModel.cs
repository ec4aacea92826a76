/*
 * Holds one row of a search result list: a folder, a full-text hit or a document-title match. It
 * supplies the icon, favourite and status image names that a cell binds to. The row is identified
 * by the public CabinetID, FolderID and DocumentID fields and labelled by DisplayName and
 * DisplayName2. Its two commands post MessagingCenter messages with this row as sender;
 * RemoveCommands and AddCommands drop and rebuild them. The StatusID and BookmarkID setters raise
 * PropertyChanged for the image properties computed from them, while DisplayIcon depends on
 * ItemType and Extension, which raise none.
 */
using Cabinet.Portable.Models;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace IxbeLio.ViewModels
{
    public class SearchResultsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Selects how DisplayIcon picks its image. Folder always shows the folder icon, while FTS
        /// and DocTitle take the icon from Extension.
        /// </summary>
        public enum SearchItemType
        {
            Folder,
            FTS,
            DocTitle,
        }
        public SearchResultsViewModel()
        {
            TheCellsBackGroundColor = Color.Transparent;
            //
            ShowItemInformationCommand = new Command<SearchResultsViewModel>((SearchVWMdl) => {
                MessagingCenter.Send<SearchResultsViewModel>(this, "ShowItemInformation");
            });
            //
            ShowItemMenuCommand = new Command<SearchResultsViewModel>((SearchVWMdl) => {
                MessagingCenter.Send<SearchResultsViewModel>(this, "ShowItemMenu");
            });
        }

        public void RemoveCommands()
        {
            // Setting the command properties raises no PropertyChanged.
            ShowItemInformationCommand = null;
            ShowItemMenuCommand = null;
        }
        public void AddCommands()
        {
            // Builds the same two commands the constructor creates, for a row whose commands were
            // removed. Like RemoveCommands, it raises no change notification.
            ShowItemInformationCommand = new Command<SearchResultsViewModel>((SearchVWMdl) => {
                MessagingCenter.Send<SearchResultsViewModel>(this, "ShowItemInformation");
            });
            //
            ShowItemMenuCommand = new Command<SearchResultsViewModel>((SearchVWMdl) => {
                MessagingCenter.Send<SearchResultsViewModel>(this, "ShowItemMenu");
            });
        }

        public ICommand ShowItemInformationCommand { get; protected set; }
        public ICommand ShowItemMenuCommand { get; protected set; }
        //Properties
        //thecellsbackgroundcolor
        private Color _TheCellsBackGroundColor;
        public Color TheCellsBackGroundColor
        {
            get { return _TheCellsBackGroundColor; }
            set { _TheCellsBackGroundColor = value; NotifyPropertyChanged(); }
        }
        /// <summary>
        /// Plain public fields: they stay zero until the caller fills them in, and changing them
        /// notifies nobody.
        /// </summary>
        public int CabinetID = 0;
        public int FolderID = 0;
        public int DocumentID = 0;
        /// <summary>
        /// Changing ItemType raises no PropertyChanged, so a bound DisplayIcon is not told to
        /// re-read when the type changes.
        /// </summary>
        public SearchResultsViewModel.SearchItemType ItemType { get; set; }//Used to determine which method to use for sorting, select and double tap
        //StatusID
        private int _StatusID;
        public int StatusID
        {
            get { return _StatusID; }
            set
            {
                // Each set makes bound views re-read GetStatusImage.
                _StatusID = value;
                NotifyPropertyChanged("GetStatusImage");
            }
        }
        //BookmarkID
        public int _BookmarkID;//Used to show Favorite Icon
        /// <summary>
        /// _BookmarkID is a public field, so writing it directly skips the GetFavoriteImage
        /// notification that this setter raises.
        /// </summary>
        public int BookmarkID
        {
            get {
                return _BookmarkID;
            }
            set
            {
                _BookmarkID = value;
                NotifyPropertyChanged("GetFavoriteImage");
            }
        }
        //Extension
        public string Extension;
        //DisplayName
        private string _DisplayName;
        public string DisplayName
        {
            get {  return _DisplayName; }
            set {
                _DisplayName = value;
                // Passes its own name explicitly, which matches what CallerMemberName would
                // supply.
                NotifyPropertyChanged(nameof(SearchResultsViewModel.DisplayName));
            }
        }
        //DisplayName2
        private string _DisplayName2;
        public string DisplayName2
        {
            get { return _DisplayName2; }
            set {
                _DisplayName2 = value;
                NotifyPropertyChanged(nameof(SearchResultsViewModel.DisplayName2));
            }
        }
        /// <summary>
        /// Extension may be null and raises no notification. For FTS and DocTitle rows it is
        /// lowercased and trimmed, and every dot is removed. Example: " .PDF" becomes "pdf" and
        /// gives pdf.png. Listed document and image types map to an icon of the same name. Audio,
        /// web and video types each share one icon. Anything else, including a null or empty
        /// Extension, gives unknown.png.
        /// </summary>
        public string DisplayIcon {
            get
            {
                if (ItemType == SearchResultsViewModel.SearchItemType.Folder)//Folder
                {
                    return $"folder.png";
                }
                else if(ItemType == SearchResultsViewModel.SearchItemType.FTS || ItemType == SearchResultsViewModel.SearchItemType.DocTitle)
                {
                    string _extendedImage = "";
                    //
                    switch ((Extension ?? "").ToLower().Trim().Replace(".",""))
                    {
                        case "bmp":
                        case "doc":
                        case "docx":
                        case "dwg":
                        case "gif":
                        case "jpeg":
                        case "jpg":
                        case "msg":
                        case "numbers":
                        case "one":
                        case "pages":
                        case "pdf":
                        case "png":
                        case "ppt":
                        case "pptx":
                        case "pub":
                        case "tif":
                        case "tiff":
                        case "txt":
                        case "vsd":
                        case "vtx":
                        case "xfm":
                        case "xls":
                        case "xlsx":
                            _extendedImage = $"{(Extension ?? "").ToLower().Trim().Replace(".", "")}.png";
                            break;
                        case "mp3":
                        case "wav":
                        case "mp4":
                        case "ogg":
                        case "mid":
                        case "midi":
                        case "aif":
                        case "aiff":
                            _extendedImage = "audio.png";
                            break;
                        case "htm":
                        case "html":
                        case "mht":
                        case "mhtml":
                        case "xhtml":
                            _extendedImage = "html.png";
                            break;
                        case "wvm":
                        case "avi":
                        case "mpg":
                            _extendedImage = "video.png";
                            break;
                        default://Unknown
                            _extendedImage = "unknown.png";
                            break;
                    }
                    return _extendedImage;
                }
                else
                {
                    // Reached only for an ItemType value outside the three named members.
                    return $"unknown.png";
                }
            }
        }
        public string GetFavoriteImage
        {
            get
            {
                // Zero or a negative bookmark ID shows no favourite icon.
                if (BookmarkID > 0) { return $"favorite.png"; } else { return null; }
            }
        }
        public string GetStatusImage
        {
            get
            {
                string _StatusImage;
                //
                switch (StatusID)
                {
                    case (int)Enumerations.Status.CheckedIn:
                    case (int)Enumerations.Status.CheckedOut:
                        _StatusImage = $"access.png";
                        break;
                    case (int)Enumerations.Status.Private:     //Private
                        _StatusImage = $"private_wf.png";
                        break;
                    case (int)Enumerations.Status.Public:      //Public
                        _StatusImage = $"public_wf.png";
                        break;
                    case (int)Enumerations.Status.Locked:      //Locked
                        _StatusImage = $"locked.png";
                        break;
                    case (int)Enumerations.Status.InProcess:
                        _StatusImage = $"locked.png";
                        break;
                    case (int)Enumerations.Status.Complete:
                        _StatusImage = $"checkedout.png";
                        break;
                    default:
                        _StatusImage = null;
                        break;
                }
                return _StatusImage;
            }
        }
        //All the Property Changed Stuff and Needed Methods
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The default name is the calling member, so TheCellsBackGroundColor's setter reports
        /// itself. The other setters pass the names of the computed image properties explicitly.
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
