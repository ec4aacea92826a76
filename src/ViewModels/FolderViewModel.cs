/*
 * Wraps a folder record for display in a list cell. It turns the record's bookmark, document count
 * and status values into image file names, and raises PropertyChanged when a value one of those
 * images depends on changes. Its two commands post MessagingCenter messages with this view model
 * as sender, so a page subscribed for FolderViewModel senders can open the folder's information or
 * menu. RemoveCommands retires an instance by dropping the commands and blanking every image.
 * ConvertModelToViewModel builds instances from plain folder models by a JSON round trip.
 */
using Cabinet.Portable.Models;
using Newtonsoft.Json;
using System.Windows.Input;
using Xamarin.Forms;
using CabinetPortableFolderModel = Cabinet.Portable.Models.FolderModel;

namespace IxbeLio.ViewModels
{
    public class FolderViewModel : FolderModel, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by RemoveCommands and never cleared; while it is true, all four image getters
        /// return null.
        /// </summary>
        private bool IsDestroy = false;

        public FolderViewModel()
        {
            TheCellsBackGroundColor = Color.Transparent;
            //
            ShowFolderInformationCommand = new Command<FolderViewModel>((FolderVWMdl) => {
                MessagingCenter.Send<FolderViewModel>(this, "ShowFolderInformation");
            });
            //
            ShowFolderMenuCommand = new Command<FolderViewModel>((FolderVWMdl) => {
                MessagingCenter.Send<FolderViewModel>(this, "ShowFolderMenu");
            });
        }
        ~FolderViewModel()
        {
            // Only clears the two command properties; no notifications are raised here.
            ShowFolderInformationCommand = null;
            ShowFolderMenuCommand = null;
        }

        public void RemoveCommands()
        {
            // The command properties are set to null without any change notification.
            ShowFolderInformationCommand = null;
            ShowFolderMenuCommand = null;
            //
            IsDestroy = true;
            //
            NotifyPropertyChanged(nameof(FolderViewModel.GetFolderFavoriteImage));
            NotifyPropertyChanged(nameof(FolderViewModel.GetFolderImage));
            NotifyPropertyChanged(nameof(FolderViewModel.GetFolderStatusImage));
            NotifyPropertyChanged(nameof(FolderViewModel.GetInformationImage));
        }
        public ICommand ShowFolderInformationCommand { get; protected set; }
        public ICommand ShowFolderMenuCommand { get; protected set; }
        //Properties
        private Color _TheCellsBackGroundColor;
        public Color TheCellsBackGroundColor
        {
            get { return _TheCellsBackGroundColor; }
            set { _TheCellsBackGroundColor = value; NotifyPropertyChanged(); }
        }
        public string GetFolderFavoriteImage
        {
            get
            {
                if (IsDestroy == true) { return null; }
                // A bookmark ID above zero marks a favourite; zero or a negative ID gives no
                // image.
                if (BookMarkID > 0) { return "favorite.png"; } else { return null; }
            }
        }
        public string GetFolderImage
        {
            get
            {
                if (IsDestroy == true) { return null; }
                // Example: a DocumentCount of 0 or below shows folder.png, and a count of 5 shows
                // folder_not_empty.png.
                if (DocumentCount <= 0) { return "folder.png"; } else { return "folder_not_empty.png"; }
            }
        }
        public string GetFolderStatusImage
        {
            get
            {
                if (IsDestroy == true) { return null; }
                //
                string _StatusImage;
                //
                switch (StatusID)
                {
                    case (int)Enumerations.Status.CheckedIn:
                    case (int)Enumerations.Status.CheckedOut:
                        _StatusImage = "access.png";
                        break;
                    case (int)Enumerations.Status.Private:     //Private
                        _StatusImage = "private_wf.png";
                        break;
                    case (int)Enumerations.Status.Public:      //Public
                        _StatusImage = "public_wf.png";
                        break;
                    case (int)Enumerations.Status.Locked:      //Locked
                        _StatusImage = "lock.png";
                        break;
                    case (int)Enumerations.Status.InProcess:
                        _StatusImage = "lock.png";
                        break;
                    case (int)Enumerations.Status.Complete:
                        _StatusImage = "checkedout.png";
                        break;
                    default:
                        _StatusImage = null;
                        break;
                }
                return _StatusImage;
            }
        }
        public string GetInformationImage
        {
            get
            {
                if (IsDestroy == true) { return null; }
                   // Always info.png until the instance is retired.
                   return "info.png";
            }
        }
        /// <summary>
        /// Excluded from JSON, so ConvertModelToViewModel's round trip neither writes nor reads
        /// this computed text. The text is whatever GetFolderIndexValueByID returns for
        /// DisplayIndexA.
        /// </summary>
        [JsonIgnore]
        public string DisplaySortIndex
        {
            get {
                return $"{GetFolderIndexValueByID(base.DisplayIndexA, true)}";
            }
        }
        [JsonIgnore]
        public string DisplayReferenceIndex
        {
            get {
                return $"{GetFolderIndexValueByID(base.DisplayIndexB, true)}";
            }
        }
        /// <summary>
        /// Both display index strings are computed from base values, so replacing this array tells
        /// bound views to re-read them.
        /// </summary>
        public override string[] Indexes
        {
            get { return base.Indexes; }
            set {
                base.Indexes = value;
                //
                NotifyPropertyChanged(nameof(FolderViewModel.DisplaySortIndex));
                NotifyPropertyChanged(nameof(FolderViewModel.DisplayReferenceIndex));
            }
        }
        public string ThisFolder//This is used as a note in the LongPress Item.
        {
            // Example: cabinet 3 and folder 17 give "3|17".
            get { return $"{CabinetID}|{FolderID}"; }
        }
        //StatusID
        private int _StatusID;
        public override int StatusID
        {
            get { return _StatusID; }
            set
            {
                // Reads and writes only _StatusID; each set makes bound views re-read the status
                // icon.
                _StatusID = value;
                NotifyPropertyChanged("GetFolderStatusImage");
            }
        }
        //BookMarkId
        private int _BookMarkID;
        public override int BookMarkID
        {
            get { return _BookMarkID; }
            set
            {
                // Reads and writes only _BookMarkID; each set makes bound views re-read the
                // favourite icon.
                _BookMarkID = value;
                NotifyPropertyChanged("GetFolderFavoriteImage");
            }
        }

        //All the Property Changed Stuff and Needed Methods
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so TheCellsBackGroundColor's
        /// setter reports itself. With no subscribers, nothing is raised.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public static FolderViewModel ConvertModelToViewModel(CabinetPortableFolderModel CabinetPortableFolderModel)
        {
            // The constructor runs during deserialization, so the result gets fresh commands and a
            // transparent background. Properties named in the JSON pass through this class's
            // setters. Those setters raise notifications, which no view can be subscribed to yet.
            // A null model serializes as null and comes back as null.
            string convertModel = JsonConvert.SerializeObject(CabinetPortableFolderModel);
            return JsonConvert.DeserializeObject(convertModel, typeof(FolderViewModel)) as FolderViewModel;
        }

    }
}
