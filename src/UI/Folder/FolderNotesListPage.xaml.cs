/*
 * Shows the notes of one folder in a list and opens a modal add/edit page for them.
 * LoadFolderNoteList fills the list from the static FolderInformationPage.CachedFolderInfo, and
 * the tap and new-note handlers push an AddEditFolderNotePage and subscribe to its added, edited
 * and deleted events. Those events patch the shared cached FolderNotes collection on the main
 * thread and then rebind the list so it redraws. CabinetMdl and Folder must be set before loading
 * or tapping, because every path reads their IDs.
 */
using System;
using System.Linq;
using Cabinet.Portable;
using Cabinet.Portable.Models;
using IxbeLio.Common;
using IxbeLio.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.UI.Folder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FolderNotesListPage : ContentPage
    {
        #region Data Members
        /// <summary>
        /// Set by the caller before use; if either is null, the handlers throw, and the catch
        /// blocks either show the message or, in LoadFolderNoteList, swallow it.
        /// </summary>
        public CabinetModel CabinetMdl;
        public FolderViewModel Folder;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="FolderNotesListPage"/> class.
        /// </summary>
        public FolderNotesListPage()
        {
            InitializeComponent();

            // The cast needs the app-wide resource stored under this key to be a Style.
            Style = (Style)Application.Current.Resources["DefaultPageStyle"];

            AddCustomToolBar();
        }

        ~FolderNotesListPage()
        {
        }
        #endregion

        #region Methods
        private void AddCustomToolBar()
        {
            // The custom navigation bar is wired and shown only on Android in split view;
            // elsewhere it keeps its XAML settings.
            if (Device.RuntimePlatform == Device.Android)
            {
                if (App.IsSplitView)
                {
                    MyNavBar.ParentPage = this;
                    MyNavBar.IsVisible = true;
                }
            }
        }
        #endregion

        #region Events
        private async void lstFolderNotes_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Detaching the handler while it runs stops a fast double tap from pushing two
                // modal pages; the finally block attaches it again.
                lstFolderNotes.ItemTapped -= lstFolderNotes_ItemTapped;
                if (e.Item != null)
                {
                    // Tapped items of any other type give null here and are ignored.
                    var selected = (e.Item as FolderInfoModel.FolderNoteModel);

                    if (selected != null)
                    {
                        AddEditFolderNotePage FolderNotesView = new AddEditFolderNotePage();
                        FolderNotesView.CabinetID = CabinetMdl.CabinetID;
                        FolderNotesView.FolderID = Folder.FolderID;

                        FolderNotesView.IsAlert = selected.IsAlert;
                        FolderNotesView.CreateDateTime = selected.CreateDateTime;
                        FolderNotesView.Subject = selected.Description;
                        FolderNotesView.Note = selected.Note;
                        FolderNotesView.NoteID = selected.NoteID;
                        // The edit callback runs later, when the modal page raises it, so it works
                        // on the cached list as it is at that time.
                        FolderNotesView.FolderNoteEditEvent += delegate (NoteModel NoteMdl)
                        {
                            Device.BeginInvokeOnMainThread(() => 
                            {
                                // Find the model that we need to replace
                                FolderInfoModel.FolderNoteModel item = FolderInformationPage.CachedFolderInfo.FolderNotes.FirstOrDefault(i => i.NoteID == NoteMdl.NoteID);
                                // This relies on the edited NoteID being in the cached list; with
                                // no match, IndexOf returns -1 and RemoveAt throws.
                                int index = FolderInformationPage.CachedFolderInfo.FolderNotes.IndexOf(item);
                                // Remove item
                                FolderInformationPage.CachedFolderInfo.FolderNotes.RemoveAt(index);

                                // Add the model back into the collection
                                var editedItem = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(NoteMdl), typeof(FolderInfoModel.FolderNoteModel)) as FolderInfoModel.FolderNoteModel;
                                // Inserting at the old index keeps the note in its row. The JSON
                                // round trip above copies NoteModel properties into a new
                                // FolderNoteModel by matching JSON names.
                                FolderInformationPage.CachedFolderInfo.FolderNotes.Insert(index, editedItem);

                                // Rebind to refresh
                                var tempItems = lstFolderNotes.ItemsSource;
                                // Assigning the same collection instance again would not change
                                // the property, so it is cleared first to force the ListView to
                                // rebuild its cells.
                                lstFolderNotes.ItemsSource = null;
                                lstFolderNotes.ItemsSource = tempItems;

                                // Brings the replaced row into view, since the rebind may reset
                                // the scroll position.
                                lstFolderNotes.ScrollTo(editedItem, position: ScrollToPosition.Center, animated: true);
                            });
                        };
                        // Same lookup as the edit case, but the note is only removed; the list is
                        // not hidden when the last note goes.
                        FolderNotesView.FolderNoteDeletedEvent += delegate (int NoteID)
                        {
                            Device.BeginInvokeOnMainThread(() => 
                            {
                                // Find the model that we need to remove
                                FolderInfoModel.FolderNoteModel item = FolderInformationPage.CachedFolderInfo.FolderNotes.FirstOrDefault(i => i.NoteID == NoteID);
                                int index = FolderInformationPage.CachedFolderInfo.FolderNotes.IndexOf(item);
                                // Remove item
                                FolderInformationPage.CachedFolderInfo.FolderNotes.RemoveAt(index);

                                // Rebind to refresh
                                var tempItems = lstFolderNotes.ItemsSource;
                                lstFolderNotes.ItemsSource = null;
                                lstFolderNotes.ItemsSource = tempItems;
                            });
                        };

                        // The event handlers are attached before the push, so the page cannot
                        // raise an event that nobody has subscribed to yet.
                        await Navigation.PushModalAsync(FolderNotesView);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or pushing the page is shown to the user instead of
                // escaping the async void handler.
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            finally
            {
                lstFolderNotes.ItemTapped += lstFolderNotes_ItemTapped;
                // Clearing the selection lets the same row be tapped again, because tapping an
                // already selected row would otherwise leave no visible change.
                lstFolderNotes.SelectedItem = null;
            }
        }
        #endregion

        private async void btnNewNote_Clicked(object sender, EventArgs e)
        {
            try
            {
                AddEditFolderNotePage FolderNotesView = new AddEditFolderNotePage();
                FolderNotesView.CabinetID = CabinetMdl.CabinetID;
                FolderNotesView.FolderID = Folder.FolderID;
                // The list may have been hidden because it was empty, so the callback shows it and
                // binds it to the cached notes before adding the new one.
                FolderNotesView.FolderNoteAddedEvent += delegate (NoteModel NoteMdl)
                {
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        lblNoInfoFound.IsVisible = false;
                        lstFolderNotes.IsVisible = true;
                        lstFolderNotes.ItemsSource = FolderInformationPage.CachedFolderInfo.FolderNotes;

                        var newItem = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(NoteMdl), typeof(FolderInfoModel.FolderNoteModel)) as FolderInfoModel.FolderNoteModel;
                        // New notes go at the end of the cached list. That list is the
                        // ItemsSource, so the rebind below shows the new note.
                        FolderInformationPage.CachedFolderInfo.FolderNotes.Add(newItem);

                        // Rebind to refresh
                        var tempItems = lstFolderNotes.ItemsSource;
                        lstFolderNotes.ItemsSource = null;
                        lstFolderNotes.ItemsSource = tempItems;

                        // Scrolls the appended note into the centre so the user sees the result.
                        lstFolderNotes.ScrollTo(newItem, position: ScrollToPosition.Center, animated: true);
                    });
                };
                await Navigation.PushModalAsync(FolderNotesView);
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// An async void method cannot be awaited, so callers cannot tell when the list is filled;
        /// any exception is caught below and is not reported.
        /// </summary>
        public async void LoadFolderNoteList()
        {
            try
            {
                if (FolderInformationPage.CachedFolderInfo == null || FolderInformationPage.CachedFolder != Folder)
                {
                    // The folder info is cached in a static field on FolderInformationPage, so the
                    // server is only asked when it is null or holds another folder, and every later
                    // load of this folder reuses the same object. A new CancellationToken() can
                    // never be cancelled.
                    FolderInformationPage.CachedFolderInfo = await new clsFolder().GetFolderInfoAsync(App.ServerURL, App.Token, new System.Threading.CancellationToken(), CabinetMdl.CabinetID, Folder.FolderID);
                    FolderInformationPage.CachedFolder = Folder;
                }

                // A null FolderNotes would throw here and be swallowed by the catch, leaving the
                // visibility of both controls unchanged.
                if (FolderInformationPage.CachedFolderInfo.FolderNotes.Count == 0)
                {
                    lblNoInfoFound.IsVisible = true;
                    lstFolderNotes.IsVisible = false;
                }
                else
                {
                    lblNoInfoFound.IsVisible = false;
                    lstFolderNotes.IsVisible = true;
                    lstFolderNotes.ItemsSource = FolderInformationPage.CachedFolderInfo.FolderNotes;

                    // On Android only, the first note is scrolled to the centre without animation
                    // after binding.
                    if (Device.RuntimePlatform == Device.Android && FolderInformationPage.CachedFolderInfo.FolderNotes != null && FolderInformationPage.CachedFolderInfo.FolderNotes.Count > 0)
                    {
                        // Scroll to the first record
                        lstFolderNotes.ScrollTo(FolderInformationPage.CachedFolderInfo.FolderNotes[0], position: ScrollToPosition.Center, animated: false);
                    }
                }

            }
            catch (Exception)
            {
                // ... something has gone wrong with the list
            }

        }
    }
}
