/*
 * Shows one workflow item in a list cell: a status caption, a sender caption, a document icon
 * chosen from the item's type and extension, and a checked-out icon. The Title, SetStatus and
 * IsCheckedOut setters write through to the base model and raise PropertyChanged for the text or
 * image that depends on them. The two commands post MessagingCenter messages with this item as
 * sender; they reuse the search rows' message names, and MessagingCenter keeps the two apart by
 * sender type. Two getters also write to the model: GetStatus sets StatusValue, and
 * GetDocumentImage replaces a blank Extension with an empty string.
 */
using Cabinet.Portable.Models.Workflow;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace IxbeLio.ViewModels
{
    public class WorkflowViewModel : WorkflowModel, System.ComponentModel.INotifyPropertyChanged
    {

        public WorkflowViewModel()
        {
            TheCellsBackGroundColor = Color.Transparent;
            //
            ShowInfoCommand = new Command<WorkflowViewModel>((WorkflowVWMdl) => {
                MessagingCenter.Send<WorkflowViewModel>(this, "ShowItemInformation");
            });
            //
            ShowItemMenuCommand = new Command<WorkflowViewModel>((WorkflowVWMdl) => {
                MessagingCenter.Send<WorkflowViewModel>(this, "ShowItemMenu");
            });
        }

        //Properties
        //thecellsbackgroundcolor
        private Color _TheCellsBackGroundColor;
        public Color TheCellsBackGroundColor
        {
            get { return _TheCellsBackGroundColor; }
            // Relies on CallerMemberName, so the notification is raised under this property's own
            // name.
            set { _TheCellsBackGroundColor = value; NotifyPropertyChanged(); }
        }
        //ShowInfoCommand
        public ICommand ShowInfoCommand { get; protected set; }
        //ShowItemMenuCommand
        public ICommand ShowItemMenuCommand { get; protected set; }
        //All the Property Changed Stuff and Needed Methods
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers, the notification is skipped.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        //Title
        public override string Title
        {
            get { return base.Title; }
            set {
                // Stores the value in the base model, then tells bound views to re-read the title.
                base.Title = value;
                NotifyPropertyChanged(nameof(WorkflowViewModel.Title));
            }
        }
        //Status
        public Cabinet.Portable.Enumerations.Status SetStatus
        {
            // Write-only: views read the status through GetStatus, and each set makes them re-read
            // it.
            set {
                base.Status = value;
                NotifyPropertyChanged(nameof(WorkflowViewModel.GetStatus));
            }
        }
        public string GetStatus
        {
            get
            {
                // Each matched case also stores the text in StatusValue on the model. A status not
                // listed leaves StatusValue unchanged, so the caption shows whatever it last held.
                // Example: OnHold gives "Status: On Hold".
                switch(Status)
                {
                    case Cabinet.Portable.Enumerations.Status.New:
                        StatusValue = "New";
                        break;
                    case Cabinet.Portable.Enumerations.Status.OnHold:
                        StatusValue = "On Hold";
                        break;
                    case Cabinet.Portable.Enumerations.Status.Rejected:
                        StatusValue = "Rejected";
                        break;
                    case Cabinet.Portable.Enumerations.Status.InProcess:
                        StatusValue = "In-Process";
                        break;
                    case Cabinet.Portable.Enumerations.Status.Complete:
                        StatusValue = "Complete";
                        break;
                }
                return $"Status: {StatusValue}";
            }
        }
        /// <summary>
        /// A null or empty FromUserName leaves just "From: ".
        /// </summary>
        public string GetFromUsername { get { return $"From: {FromUserName}"; } }
        //GetDocumentImage
        public string GetDocumentImage
        {
            // A null or whitespace Extension is overwritten with an empty string on the model, so
            // the Trim calls below always have a string. Replies and signature requests or results
            // show paperclip.png, folders show folder.png, and any other type shows unknown.png.
            get {
                string _imageFile = "";
                if (string.IsNullOrWhiteSpace(Extension)) { Extension = ""; }
                string _extension = Extension.Trim().ToLower();
                //
                if (Type == Enumerations.WorkFlowType.Document_Reply)
                {
                    _extension = "paperclip";
                    _imageFile = $"{_extension}.png";
                }
                else if (Type == Enumerations.WorkFlowType.Signature_Request || Type == Enumerations.WorkFlowType.Signature_Result)
                {
                    _extension = "paperclip";
                    _imageFile = $"{_extension}.png";
                }
                else if (Type == Enumerations.WorkFlowType.Document)
                {
                    // Only trimming and lowercasing are applied; dots are kept, so ".pdf" falls to
                    // unknown.png while " PDF " gives pdf.png. Listed types map to an icon of
                    // their own name. Spreadsheet and slide variants use the xls and ppt icons,
                    // rtf and ods use doc.png, and media and web types share the audio, video and
                    // html icons.
                    switch (Extension.Trim().ToLower())
                    {
                        case "tif":
                        case "tiff":
                        case "jpg":
                        case "jpeg":
                        case "bmp":
                        case "png":
                        case "dwg":
                        case "gif":
                        case "doc":
                        case "docx":
                        case "txt":
                        case "ppt":
                        case "pptx":
                        case "vsx":
                        case "vtx":
                        case "vsd":
                        case "pdf":
                        case "msg":
                        case "xfm":
                        case "numbers":
                        case "one":
                        case "pages":
                        case "xls":
                        case "xlsx":
                            _imageFile = $"{_extension}.png";
                            break;
                        case "xlsm":
                        case "xltx":
                        case "xltm":
                        case "csv":
                            _imageFile = $"xls.png";
                            break;
                        case "pot":
                        case "ppsx":
                        case "pps":
                        case "odp":
                        case "potx":
                            _imageFile = $"ppt.png";
                            break;
                        case "rtf":
                        case "ods":
                            _imageFile = $"doc.png";
                            break;
                        case "mp3":
                        case "wav":
                        case "mp4":
                        case "ogg":
                        case "mid":
                        case "midi":
                        case "aif":
                        case "aiff":
                            _imageFile = $"audio.png";
                            break;
                        case "wvm":
                        case "avi":
                        case "mpg":
                            _imageFile = $"video.png";
                            break;
                        case "htm":
                        case "html":
                        case "mht":
                        case "mhtml":
                        case "xhtml":
                            _imageFile = $"html.png";
                            break;
                        default://Unknown
                            _extension = "unknown";
                            _imageFile = $"{_extension}.png";
                            break;
                    }
                }
                else if (Type == Enumerations.WorkFlowType.Folder)
                {
                    _extension = "folder";
                    _imageFile = $"{_extension}.png";
                }
                else
                {
                    _extension = "unknown";
                    _imageFile = $"{_extension}.png";
                }
                //
                return _imageFile;
            }
        }
        public string GetFavoriteImage { get
            {
                // Workflow items show no favourite icon.
                return null;
            }
        }
        //StatusImage Handling
        public override bool IsCheckedOut
        {
            //Determines if the CheckedOut icon shows
            get
            {
                return base.IsCheckedOut;
            }
            set {
                // Each set makes bound views re-read GetStatusImage.
                base.IsCheckedOut = value;
                NotifyPropertyChanged("GetStatusImage");
            }
        }
        public string GetStatusImage
        {
            get {
                // Shows checkedout.png only while IsCheckedOut is true; otherwise null, so no
                // status icon is drawn.
                if(IsCheckedOut == true)
                {
                    return "checkedout.png";
                } else
                {
                    return null;
                }
            }
        }
    }
}
