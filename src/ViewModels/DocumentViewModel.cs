/*
 * Wraps DocumentModel for document list cells. Three commands broadcast this instance through
 * MessagingCenter under fixed message names. Derived getters turn the extension, status and
 * bookmark into image file names through the two static lookups at the bottom, which the checkout
 * view model also uses. RemoveCommands is the teardown step: it drops the commands, makes every
 * image getter return null, and announces each getter so bound cells clear their images.
 */
using Cabinet.Portable.Models;
using Cabinet.Portable.Models.Document;
using System.Windows.Input;
using Xamarin.Forms;

namespace IxbeLio.ViewModels
{
    /// <summary>
    /// Adds change notices to the document model so list cells can bind to the icon properties
    /// below. The status and bookmark setters keep their values in the model and announce the
    /// icon that depends on them.
    /// </summary>
    public class DocumentViewModel : DocumentModel, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by RemoveCommands and never cleared, so once it is true every image getter
        /// returns null.
        /// </summary>
        private bool IsDestroy = false;

        public DocumentViewModel()
        {
            // This runs before any handler is attached, so the notice goes nowhere and only the
            // field is set.
            TheCellsBackGroundColor = Color.Transparent;
            //
            ShowDocumentAttachmentsCommand = new Command<DocumentViewModel>((DocumentVWMdl) => {
                // The parameter DocumentVWMdl is ignored, and subscribers receive this instance as
                // the sender. To hear these messages, a subscriber must use the same message text
                // and DocumentViewModel as the sender type.
                MessagingCenter.Send<DocumentViewModel>(this, "OpenDocumentAttachments");
            });
            //
            ShowDocumentMenuCommand = new Command<DocumentViewModel>((DocumentVWMdl) => {
                MessagingCenter.Send<DocumentViewModel>(this, "ShowDocumentMenu");
            });
            //
            ShowDocumentInformationCommand = new Command<DocumentViewModel>((DocumentVWMdl) => {
                MessagingCenter.Send<DocumentViewModel>(this, "ShowDocumentInformation");
            });
        }
        ~DocumentViewModel()
        {
            ShowDocumentAttachmentsCommand = null;
            ShowDocumentMenuCommand = null;
            ShowDocumentInformationCommand = null;
        }

        /// <summary>
        /// IsDestroy is set before the three notices so that cells re-reading the images get null.
        /// In the other order, they would re-read the old icons.
        /// </summary>
        public void RemoveCommands()
        {
            ShowDocumentAttachmentsCommand = null;
            ShowDocumentMenuCommand = null;
            ShowDocumentInformationCommand = null;
            //
            IsDestroy = true;
            //
            NotifyPropertyChanged(nameof(DocumentViewModel.GetDocumentImageIcon));
            NotifyPropertyChanged(nameof(DocumentViewModel.GetDocumentFavoriteImage));
            NotifyPropertyChanged(nameof(DocumentViewModel.GetDocumentStatusImage));
        }
        public ICommand ShowDocumentAttachmentsCommand { get; protected set; }
        public ICommand ShowDocumentMenuCommand { get; protected set; }
        public ICommand ShowDocumentInformationCommand { get; protected set; }
        //Properties
        private Color _TheCellsBackGroundColor;
        public Color TheCellsBackGroundColor
        {
            get { return _TheCellsBackGroundColor; }
            set { _TheCellsBackGroundColor = value; NotifyPropertyChanged(); }
        }
        public string GetDocumentImageIcon
        {
            get
            {
                // Each image getter checks IsDestroy first, so after RemoveCommands no lookup
                // runs.
                if (IsDestroy == true) { return null; }
                return GetImageIconForExtension(ExtensionName);
            }
        }
        public string GetDocumentFavoriteImage
        {
            get
            {
                if (IsDestroy == true) { return null; }
                // Zero or a negative bookmark id means no favourite icon.
                if (BookmarkID > 0) { return "favorite.png"; } else { return null; }
            }
        }
        public string GetDocumentStatusImage
        {
            get
            {
                if (IsDestroy == true) { return null; }
                // StatusID here is the hiding property below, which reads base.StatusID.
                return GetStatusImage(StatusID);
            }
        }
        //StatusID
        public new int StatusID
        {
            // new hides the model's StatusID, so only sets made through a DocumentViewModel
            // reference raise the icon notice. A set through a DocumentModel reference changes the
            // value with no notice.
            get { return base.StatusID; }
            set
            {
                base.StatusID = value;
                NotifyPropertyChanged(nameof(DocumentViewModel.GetDocumentStatusImage));
            }
        }
        /// <summary>
        /// StatusUserID and StatusUserName announce their own names through CallerMemberName, and
        /// no icon.
        /// </summary>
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
        //BookmarkID
        public new int BookmarkID
        {
            get { return base.BookmarkID; }
            set
            {
                // Announces only GetDocumentFavoriteImage, not BookmarkID.
                base.BookmarkID = value;
                NotifyPropertyChanged(nameof(DocumentViewModel.GetDocumentFavoriteImage));
            }
        }

        /// <summary>
        /// The icon file for a document extension, with or without its dot: ".PDF" gives
        /// "pdf.png", an unlisted or missing extension gives "unknown.png".
        /// </summary>
        internal static string GetImageIconForExtension(string Extension)
        {
            // Null becomes empty, then lower-casing, trimming and removing every dot normalise the
            // text, so " .Docx " gives "docx". Because every dot is removed, "tar.gz" becomes
            // "targz" and falls through to the default.
            string ext = (Extension ?? "").ToLower().Trim().Replace(".", "");
            switch (ext)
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
                    // The file name is built from the normalised extension itself. So "tif" and
                    // "tiff" give tif.png and tiff.png, and "jpeg" and "jpg" also give different
                    // names.
                    return $"{ext}.png";
                case "mp3":
                case "wav":
                case "mp4":
                case "ogg":
                case "mid":
                case "midi":
                case "aif":
                case "aiff":
                    // Grouped types share one icon: "MIDI" gives audio.png and "mhtml" gives
                    // html.png.
                    return "audio.png";
                case "htm":
                case "html":
                case "mht":
                case "mhtml":
                case "xhtml":
                    return "html.png";
                case "wvm":
                case "avi":
                case "mpg":
                    return "video.png";
                default://Unknown
                    // The empty text from a null or blank extension also ends up here.
                    return "unknown.png";
            }
        }

        /// <summary>
        /// The status icon for a StatusID, as folders show it; a status not listed gives null.
        /// </summary>
        internal static string GetStatusImage(int StatusID)
        {
            // StatusID is an int, so each enum case is cast. Several statuses share an icon, and
            // any value not named here gives null.
            switch (StatusID)
            {
                case (int)Enumerations.Status.CheckedIn:
                case (int)Enumerations.Status.CheckedOut:
                    return "access.png";
                case (int)Enumerations.Status.Private:
                    return "private_wf.png";
                case (int)Enumerations.Status.Public:
                    return "public_wf.png";
                case (int)Enumerations.Status.Locked:
                case (int)Enumerations.Status.InProcess:
                    return "lock.png";
                case (int)Enumerations.Status.Complete:
                    return "checkedout.png";
                default:
                    return null;
            }
        }

        //All the Property Changed Stuff and Needed Methods
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name, or with the calling member's name when none
        /// is passed.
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
