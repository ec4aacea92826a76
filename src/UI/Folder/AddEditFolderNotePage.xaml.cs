/*
 * Runs a modal page for adding, editing or deleting one folder note. The caller fills CabinetID
 * and FolderID, and for an existing note also NoteID, CreateDateTime, Subject, Note and IsAlert,
 * before showing it. A nonzero NoteID switches saving from add to update and reveals the delete
 * button. Save checks lengths, builds a NoteModel from the entry fields and the alert switch, and
 * sends it through clsNote with App.ServerURL and App.Token. On success it raises the matching
 * event so the parent can refresh, then pops the modal; any thrown message is shown in an alert
 * instead.
 */
using Cabinet.Portable;
using Cabinet.Portable.Models;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IxbeLio.UI.Folder
{
    public partial class AddEditFolderNotePage : ContentPage
    {
        #region Events
        /// <summary>
        /// These events fire only after the server call returns without throwing, and just before
        /// the page pops itself.
        /// </summary>
        public delegate void FolderNoteAddedEventHandler(NoteModel NoteMdl);
        public event FolderNoteAddedEventHandler FolderNoteAddedEvent;
        public delegate void FolderNoteEditEventHandler(NoteModel NoteMdl);
        public event FolderNoteEditEventHandler FolderNoteEditEvent;
        public delegate void FolderNoteDeletedEventHandler(int NoteID);
        public event FolderNoteDeletedEventHandler FolderNoteDeletedEvent;
        #endregion

        #region Properties
        public DateTime CreateDateTime { get; set; }
        public int CabinetID { get; set; }
        public int FolderID { get; set; }
        /// <summary>
        /// Any assignment shows the delete button, including the one SaveNewNote makes with the
        /// server's new ID. Zero, the default, means an unsaved note.
        /// </summary>
        public int NoteID
        {
            get { return _NoteID; }
            set
            {
                _NoteID = value;
                btnDelete.IsVisible = true;
            }
        }
        /// <summary>
        /// The setter only seeds the switch. Saves read swIsAlert.IsToggled directly, so the user's
        /// last toggle is stored, not _IsAlert.
        /// </summary>
        public bool IsAlert
        {
            get { return _IsAlert; }
            set
            {
                _IsAlert = value;
                swIsAlert.IsToggled = value;
            }
        }
        /// <summary>
        /// Trimmed both ways, so for example "  Rent  " is stored and returned as "Rent".
        /// </summary>
        public string Subject
        {
            get
            {
                return txtSubject.Text.Trim();
            }
            set
            {
                txtSubject.Text = value.Trim();
            }
        }
        /// <summary>
        /// Null or whitespace-only text reads as "", and anything else is trimmed, so for example "
        /// " becomes "".
        /// </summary>
        public string Note
        {
            get
            {
                if ((txtNote.Text == null))
                {
                    return "";
                }
                else if (!String.IsNullOrWhiteSpace(txtNote.Text))
                {
                    return txtNote.Text.Trim();
                }
                else
                {
                    return "";
                }
            }
            set
            {
                txtNote.Text = value.Trim();
            }
        }
        #endregion

        #region Member Variables
        private int _NoteID = 0;
        private bool _IsAlert = false;
        #endregion

        #region Initialization
        public AddEditFolderNotePage()
        {
            InitializeComponent();
            
        }
        #endregion

        #region Overrides
        protected override void OnAppearing()
        {
            // called when visible
            base.OnAppearing();

        }
        
        protected override void OnDisappearing()
        {
            // called when hidden
            base.OnDisappearing();

        }
        public bool CancelsTouchesInView = true;
        #endregion

        /// <summary>
        /// Reports failure by throwing rather than returning false, so btnSave_Clicked's catch
        /// shows the message. Nulls become "" first, because the Trim calls below would throw on
        /// null. Limits apply to trimmed text: 2000 note characters or 50 subject characters pass,
        /// but 2001 or 51 fail. The length checks run before the blank-subject check.
        /// </summary>
        private bool PreValidateSave()
        {
            // The note and subject values cannot be null, so set them to empty
            if (txtNote.Text == null) txtNote.Text = "";
            if (txtSubject.Text == null) txtSubject.Text = "";

            if (txtNote.Text.Trim().Length > 2000)
            {
                throw new Exception("Note text must be less than or equal to 2000 characters.");
            }

            if (txtSubject.Text.Trim().Length > 50)
            {
                throw new Exception("Note subject must be less than or equal to 50 characters.");
            }

            if (String.IsNullOrWhiteSpace(txtSubject.Text))
            {
                throw new Exception("Please enter a subject.  The subject cannot be blank.");
            }

            return true;
        }

        #region Events
        /// <summary>
        /// The button stays disabled while the awaited work runs, to block a second submission. The
        /// finally block re-enables it whether the save succeeded or failed.
        /// </summary>
        private async void btnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                btnOk.IsEnabled = false;

                if (PreValidateSave())
                {
                    // Picks the server call by NoteID: 0 creates a note, and any other value
                    // updates that note.
                    if (NoteID == 0)
                    {
                        await SaveNewNote();
                    }
                    else
                    {
                        await SaveEditOfNote();
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            finally
            {
                btnOk.IsEnabled = true;
            }

        }
        private async void btnCancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Gives live feedback using the same 2000-character trimmed limit as PreValidateSave. It
        /// only relabels the field and does not stop typing or saving.
        /// </summary>
        private void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtNote.Text.Trim().Length > 2000)
            {                
                lblNoteDesc.TextColor = Color.Red;
                lblNoteDesc.Text = "Note is too long.";
            }
            else
            {
                lblNoteDesc.TextColor = Color.Black;
                lblNoteDesc.Text = "Note";
            }
        }

        /// <summary>
        /// Replaced with a new source before each server call, and passed as that call's token.
        /// </summary>
        CancellationTokenSource CancelSource;

        private async void btnDelete_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Choosing "No" leaves the page open and changes nothing.
                if (await DisplayAlert(App.NameOfApp, "Are you sure you want to delete this Note?", "Yes", "No"))
                {
                   
                    CancelSource = new CancellationTokenSource();
                    // If the delete throws, the event and the pop below are skipped, and the catch
                    // shows the error while the page stays open.
                    await new clsNote().DeleteNoteAsync(App.ServerURL, App.Token, CancelSource.Token, NoteID, global::Cabinet.Portable.Enumerations.NoteType.FolderNote);

                    // Raise event on the parent form passing back a trigger to have the form refresh
                    // data from the web
                    FolderNoteDeletedEvent?.Invoke(NoteID);
                    await Navigation.PopModalAsync();
                }

            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// A new note is stamped with the current local time, and the CreateDateTime property is
        /// ignored.
        /// </summary>
        private async Task SaveNewNote()
        {
            try
            {
                // Add the note
                NoteModel FolderNoteMdl = new NoteModel()
                {
                    CabinetID = CabinetID,
                    FolderID = FolderID,
                    Note = Note,
                    IsAlert = swIsAlert.IsToggled,
                    Description = Subject,
                    CreateDateTime = System.DateTime.Now,
                    NoteType = global::Cabinet.Portable.Enumerations.NoteType.FolderNote
                };

                CancelSource = new CancellationTokenSource();
                // The ID returned by the server is also needed so the model passed to
                // FolderNoteAddedEvent carries it.
                NoteID = await new clsNote().AddNoteAsync(App.ServerURL, App.Token, CancelSource.Token, FolderNoteMdl);

                // Set the note id so if need edit we have it
                FolderNoteMdl.NoteID = NoteID;

                // Raise event on the parent form passing back a trigger to have the form refresh
                // data from the web
                FolderNoteAddedEvent?.Invoke(FolderNoteMdl);
                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                // Passes the failure up to btnSave_Clicked, which shows it in an alert and
                // re-enables the button.
                throw ex;
            }

        }

        /// <summary>
        /// An edit sends the caller-supplied CreateDateTime, so the note's creation time is kept.
        /// </summary>
        private async Task SaveEditOfNote()
        {

            try
            {
                NoteModel FolderNoteMdl = new NoteModel()
                {
                    NoteID = NoteID,
                    CabinetID = CabinetID,
                    FolderID = FolderID,
                    Note = Note,
                    IsAlert = swIsAlert.IsToggled,
                    Description = Subject,
                    CreateDateTime = CreateDateTime,
                    NoteType = global::Cabinet.Portable.Enumerations.NoteType.FolderNote
                };

                CancelSource = new CancellationTokenSource();
                await new clsNote().UpdateNoteAsync(App.ServerURL, App.Token, CancelSource.Token, FolderNoteMdl);

                // Raise event on the parent form passing back a trigger to have the form refresh
                // data from the web
                FolderNoteEditEvent?.Invoke(FolderNoteMdl);
                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                // Failures reach btnSave_Clicked the same way as in SaveNewNote, so the page stays
                // open showing the error.
                throw ex;
            }
        }
        #endregion
    }
}
