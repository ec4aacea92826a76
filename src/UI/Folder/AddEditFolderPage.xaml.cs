/*
 * Presents a modal page for creating a folder in a cabinet or editing an existing one, described
 * by its index values and a security class. On first appearance it checks edit rights for an
 * existing folder. It then loads the cabinet, its indexes, pick lists, folder classes and, for an
 * edit, the folder's stored values in parallel, building one FolderIndexViewModel per index. Save
 * validates and converts each index value into an "IndexID|value" string, asks the server again
 * about rights on the chosen class, and calls the add or edit service, raising a global event on
 * success. One CancellationTokenSource field is shared by these calls, and tapping the busy
 * overlay cancels it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Cabinet.Portable.Models;
using Cabinet.Portable.Models.FolderIndexingSupportModel;
using IxbeLio.ViewModels;
using IxbeLio.SharedUI;
using IxbeLio.Common;
using System.Threading;
using System.Globalization;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.UI.Folder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditFolderPage : ContentPage
    {
        #region Global Vars

        /// <summary>
        /// Cabinet the folder belongs to. The rights check, loading and saving all read it, so
        /// callers set it before the page appears.
        /// </summary>
        public int CabinetID { get; set; }
        /// <summary>
        /// Folder to edit. When it is above zero, PopulateFolderIndexes fetches this folder, and
        /// the edit path of save sends it as the target.
        /// </summary>
        public int FolderID { get; set; }
        /// <summary>
        /// Chooses between create and edit throughout: the title, whether the edit-rights check
        /// runs, whether loaded values fill the indexes, which class is selected by default, and
        /// which service save calls.
        /// </summary>
        public bool IsNew { get; set; }
        /// <summary>
        /// One view model per cabinet index, rebuilt by PopulateFolderIndexes and bound to the
        /// list. Save reads values from here and may write truncated or defaulted text back into
        /// it.
        /// </summary>
        public ObservableCollection<FolderIndexViewModel> FolderIndexes { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Only sets the mode and the page chrome. No data is loaded here because CabinetID and
        /// FolderID are assigned after construction and read in OnAppearing.
        /// </summary>
        public AddEditFolderPage(bool IsNew)
        {
            InitializeComponent();

            this.IsNew = IsNew;

            this.Style = (Style)Application.Current.Resources["DefaultPageStyle"];

            if (IsNew)
            {
                this.Title = "New Folder";
            }
            else
            {
                this.Title = "Edit Folder";
            }

            // On Android the title bar gets the app icon, and in split view the custom nav bar is
            // shown with this page as its parent.
            if (Device.RuntimePlatform == Device.Android)
            {
                NavigationPage.SetTitleIconImageSource(this, ImageSource.FromFile("appicon.png"));
                if (App.IsSplitView)
                {
                    MyNavBar.ParentPage = this;
                    MyNavBar.IsVisible = true;
                }
            }

            // The splitter column is one unit wide only on iOS in split view; everywhere else it
            // collapses to zero.
            if (App.IsSplitView && Device.RuntimePlatform == Device.iOS)
            {
                grdColumnSpliter.Width = 1;
            }
            else
            {
                grdColumnSpliter.Width = 0;
            }

            // Tapping the busy overlay cancels whichever request is using the shared CancelSource.
            ViewTapOut.TapOutRequested += ViewTapOut_TapOutRequested;
        }

        #endregion

        #region Security Check

        /// <summary>
        /// New folders skip the check. For edits the server is asked whether the user may perform
        /// FolderAction.Edit on this folder. Any exception, including a cancel from the overlay,
        /// counts as no rights.
        /// </summary>
        private async Task<bool> CheckThatTheUserHasEditRightsForTheFolderClassIfEdit()
        {
            if (IsNew)
            {
                return true;
            }

            try
            {
                // Reuses the shared source if one exists, so a tap-out cancel also stops this
                // call.
                if ((CancelSource == null))
                {
                    CancelSource = new CancellationTokenSource();
                }

                return await new global::Cabinet.Portable.clsFolder().FolderActionCheckAsync(App.ServerURL, App.Token, CancelSource.Token, CabinetID, FolderID, global::Cabinet.Portable.Enumerations.FolderAction.Edit);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private async Task<bool> CheckThatTheServerIsAVersionThatSupportsEdit()
        {
            await Task.Delay(100);

            return true;
        }

        #endregion

        #region Page Navigation

        /// <summary>
        /// OnAppearing can fire more than once while the page lives, such as when a modal opened
        /// from it closes. This flag keeps the check and the load from running again and rebuilding
        /// FolderIndexes over entered values.
        /// </summary>
        private bool PageAlreadyLoaded { get; set; }

        protected async override void OnAppearing()
        {
            if (!PageAlreadyLoaded)
            {
                // Set before the await, so a second OnAppearing raised while the check is pending
                // does not start another one.
                PageAlreadyLoaded = true;
                if (!await CheckThatTheUserHasEditRightsForTheFolderClassIfEdit())
                {
                    // Without rights the form grid is hidden and only the error grid shows;
                    // nothing is loaded.
                    gridMaster.IsVisible = false;
                    lblError.Text = "You do not have edit rights for this folder security class.";
                    grdErrorDisplay.IsVisible = true;
                }
                else
                {
                    grdErrorDisplay.IsVisible = false;
                    gridMaster.IsVisible = true;

                    // PopulateFolderIndexes is async void and not awaited, so OnAppearing returns
                    // while the load runs under the overlay it shows.
                    PopulateFolderIndexes();
                    PageAlreadyLoaded = true;
                }
            }
        }

        private void ViewTapOut_TapOutRequested()
        {
            // Cancels only. The source is not disposed or cleared, and the next load or save
            // replaces it.
            if(CancelSource != null)
            {
                CancelSource.Cancel();
            }
        }

        /// <summary>
        /// Closes this modal without saving anything.
        /// </summary>
        private async void btnCancel_Clicked(object sender, EventArgs args)
        {
            await this.Navigation.PopModalAsync();
        }

        #endregion

        /// <summary>
        /// Passes when at least one index has non-whitespace text. It runs before save fills blank
        /// numeric fields with "0", so those defaults never make a folder valid. The thrown message
        /// is shown by the save handler's catch.
        /// </summary>
        private void ValidateCreate()
        {
            bool isFolderValid = false;

            foreach (var Idx in FolderIndexes)
            {
                if (!string.IsNullOrWhiteSpace(Idx.Value))
                {
                    isFolderValid = true;
                    break;
                }
            }

            if (!isFolderValid)
            {
                throw new Exception("Folder must contain at least one index with a value.");
            }
        }

        private async void btnSave_Clicked(object sender, EventArgs args)
        {
            try
            {
                // Save stays disabled and the overlay stays shown until the finally block, so
                // repeated taps cannot start a second save.
                btnSave.IsEnabled = false;
                ViewTapOut.IsVisible = true;

                // A fresh source for each save, because a token cancelled by an earlier tap-out
                // stays cancelled.
                CancelSource = new CancellationTokenSource();

                // Bounds that the numeric index types are checked against. For example, a currency
                // value of 1000000000000000 is refused because it exceeds 922337203685477.00.
                decimal currencyMin = -922337203685477.00M;
                decimal currencyMax = 922337203685477.00M;
                decimal decimalMin = -9999999999999999.99M;
                decimal decimalMax = 9999999999999999.99M;
                int intMin = int.MinValue;
                int intMax = int.MaxValue;

                try
                {
                    // Validation and every conversion below throw with a user-facing message. The
                    // catch at the end of this block shows that message, and nothing is sent.
                    ValidateCreate();

                    FolderCreateEditModel NewOrEditFolder = new FolderCreateEditModel();
                    NewOrEditFolder.CabinetID = this.CabinetID;

                    // The security class is the picker's current entry, looked up by position in
                    // the array PopulateFolderIndexes assigned as ItemsSource.
                    FolderSensitivityModel[] items = cmbFolderSensitivity.ItemsSource as FolderSensitivityModel[];
                    NewOrEditFolder.SecurityID = items[cmbFolderSensitivity.SelectedIndex].ClassID;

                    // Each index becomes one "IndexID|value" string in Indexes; for example, index
                    // 12 holding "abc" becomes "12|abc".
                    foreach (var Idx in FolderIndexes)
                    {
                        // Values longer than 75 characters are cut to 75, and the shortened text
                        // is written back into the view model before any type check.
                        if (Idx.Value.Length > 75)
                        {
                            Idx.Value = Idx.Value.Substring(0, 75);
                        }

                        switch (Idx.IndexModel.TypeID)
                        {
                            case (int)FieldType.Date: // Datetime
                                try
                                {
                                    // A blank date is sent with an empty value, for example "12|".
                                    if (string.IsNullOrWhiteSpace(Idx.Value))
                                    {
                                        NewOrEditFolder.Indexes.Add($"{Idx.IndexModel.IndexID}|{Idx.Value}");
                                    }
                                    else
                                    {
                                        // Parsed with the current culture, then written out in the
                                        // invariant sortable "s" pattern yyyy-MM-ddTHH:mm:ss, so
                                        // the server gets one format whatever the device locale.
                                        DateTime selectedDate = Convert.ToDateTime(Idx.Value);
                                        string sDate = selectedDate.ToString("s", CultureInfo.InvariantCulture);
                                        NewOrEditFolder.Indexes.Add($"{Idx.IndexModel.IndexID}|{sDate}");
                                    }
                                }
                                catch (Exception)
                                {
                                    // Any parse failure is rethrown with the index name and the
                                    // raw text, replacing the framework's message.
                                    throw new Exception($"Index: '{Idx.Name}' value is not a proper date format.  Value was '{Idx.Value}'");
                                }
                                break;
                            case (int)FieldType.Amount: // Currency
                                try
                                {
                                    //Empty Value
                                    if (string.IsNullOrWhiteSpace(Idx.Value))
                                    {
                                        // A blank currency becomes "0", and this change stays on
                                        // the view model.
                                        Idx.Value = "0";
                                    }

                                    // The text is sent as typed, so it is checked the way the
                                    // server reads it: invariant culture, "." as the decimal mark
                                    // and no group separators. A value like "1,5" is refused here.
                                    if (decimal.TryParse(Idx.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal convertedDecimal))
                                    {
                                        // Both out-of-range and unparseable input throw an empty
                                        // exception only to reach the catch below, which builds
                                        // the message.
                                        if (convertedDecimal < currencyMin || convertedDecimal > currencyMax)
                                        {
                                            throw new Exception();
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception();
                                    }

                                    NewOrEditFolder.Indexes.Add($"{Idx.IndexModel.IndexID}|{Idx.Value}");
                                }
                                catch (Exception)
                                {
                                    // The range in the message is formatted as currency in the
                                    // device culture, while the input itself must use the
                                    // invariant format.
                                    throw new Exception($"Index: '{Idx.Name}' value is not a proper currency format.  Value was '{Idx.Value}'. Acceptable values are {currencyMin.ToString("C", CultureInfo.CurrentCulture)} to {currencyMax.ToString("C", CultureInfo.CurrentCulture)}");
                                }
                                break;
                            case (int)FieldType.Double: // Decimal
                                try
                                {
                                    //Empty Value
                                    if (string.IsNullOrWhiteSpace(Idx.Value))
                                    {
                                        Idx.Value = "0";
                                    }

                                    // Same invariant parse as currency, but with the wider bounds
                                    // of plus or minus 9999999999999999.99.
                                    if (decimal.TryParse(Idx.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal convertedDecimal))
                                    {
                                        if ((convertedDecimal < decimalMin) || (convertedDecimal > decimalMax))
                                        {
                                            throw new Exception();
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception();
                                    }

                                    NewOrEditFolder.Indexes.Add($"{Idx.IndexModel.IndexID}|{Idx.Value}");
                                }
                                catch (Exception)
                                {
                                    // N2 without a culture argument uses the current culture's
                                    // group and decimal marks, for example
                                    // -9,999,999,999,999,999.99 under en-US.
                                    string lowDec = decimalMin.ToString("N2");
                                    string highDec = decimalMax.ToString("N2");
                                    throw new Exception($"Index: '{Idx.Name}' value is not a proper decimal format.  Value was '{Idx.Value}'. Acceptable values are {lowDec} to {highDec}");
                                }

                                break;
                            case (int)FieldType.Numeric: // Integer
                                try
                                {
                                    //Empty Value
                                    if (string.IsNullOrWhiteSpace(Idx.Value))
                                    {
                                        Idx.Value = "0";
                                    }

                                    // int.TryParse uses the current culture and the default
                                    // integer style, so "1,000" and "1.5" fail, and so does text
                                    // beyond the int range such as "2147483648".
                                    if (int.TryParse(Idx.Value, out int convertedInt))
                                    {
                                        if ((convertedInt < intMin) || (convertedInt > intMax))
                                        {
                                            throw new Exception();
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception();
                                    }

                                    NewOrEditFolder.Indexes.Add($"{Idx.IndexModel.IndexID}|{Idx.Value}");
                                }
                                catch (Exception)
                                {
                                    throw new Exception($"Index: '{Idx.Name}' value is not a proper numeric format.  Value was '{Idx.Value}'. Acceptable values are {intMin.ToString("N", CultureInfo.CurrentCulture)} to {intMax.ToString("N", CultureInfo.CurrentCulture)}");
                                }
                                break;
                            // Indexes of this type add no entry at all to Indexes.
                            case 6: // Button - We won't send anythign to the server so do nothing here
                                break;
                            default: // Anything else
                                // Other types are sent as typed, after the 75-character cut.
                                NewOrEditFolder.Indexes.Add($"{Idx.IndexModel.IndexID}|{Idx.Value}");
                                break;
                        }
                    }

                    global::Cabinet.Portable.clsFolder Fol = new global::Cabinet.Portable.clsFolder();

                    if (IsNew)
                    {
                        // Rights are checked against the class chosen in the picker by asking the
                        // server again, rather than relying on the lists fetched at load time.
                        if (!await DoWeHaveRightsToTheSelectedClass(global::Cabinet.Portable.Enumerations.enumRights.folderCreate))
                        {
                            await DisplayAlert(App.NameOfApp, "You do not have create rights for this class.", "Ok");
                        }
                        else
                        {
                            // A returned ID of zero or less is treated as a failed create.
                            int createdID = await Fol.AddFolderAsync(App.ServerURL, App.Token, CancelSource.Token, NewOrEditFolder);

                            if (createdID <= 0)
                            {
                                await DisplayAlert(App.NameOfApp, "Folder create failed.", "Ok");
                            }
                            else
                            {
                                // The add event carries the cabinet and the new folder ID. The
                                // modal closes only after the alert is dismissed.
                                GlobalEvents.FireFolderAddEvent(CabinetID, createdID);
                                await DisplayAlert(App.NameOfApp, "Folder Created", "Ok");
                                await this.Navigation.PopModalAsync();
                            }
                        }
                    }
                    else
                    {
                        // The edit path checks folderEdit rights to the selected class.
                        if (!await DoWeHaveRightsToTheSelectedClass(global::Cabinet.Portable.Enumerations.enumRights.folderEdit))
                        {
                            await DisplayAlert(App.NameOfApp, "You do not have edit rights for this class.", "Ok");
                        }
                        else
                        {   
                            // FolderID is set only on the edit path; a create leaves it at the
                            // model's default.
                            NewOrEditFolder.FolderID = this.FolderID;

                            // EditFolderAsync reports success as a bool. On false the page stays
                            // open with the entered values.
                            if(await Fol.EditFolderAsync(App.ServerURL, App.Token, CancelSource.Token, NewOrEditFolder))
                            {
                                GlobalEvents.FireFolderEditEvent(CabinetID, NewOrEditFolder.FolderID);
                                await DisplayAlert(App.NameOfApp, "Folder updated", "Ok");
                                await this.Navigation.PopModalAsync();
                            }
                            else
                            {
                                ViewTapOut.IsVisible = false;
                                await DisplayAlert(App.NameOfApp, "Folder update failed.", "Ok");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The inner catch shows the validation and conversion messages, and anything
                    // else thrown while preparing the model or calling the service.
                    ViewTapOut.IsVisible = false;
                    await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
                }
            }
            catch (Exception bigex)
            {
                // The outer catch shows any message thrown before the inner try is reached.
                ViewTapOut.IsVisible = false;
                await DisplayAlert(App.NameOfApp, bigex.Message, "Ok");
            }
            finally
            {
                // Runs after every path, including a successful pop, re-enabling Save and hiding
                // the overlay.
                btnSave.IsEnabled = true;
                ViewTapOut.IsVisible = false;
            }
        }

        /// <summary>
        /// Fetches the classes the user holds TheRight on in this cabinet and reports whether the
        /// picker's selected ClassID is among them. Any failure, such as no selection, a network
        /// error or a cancel, yields false, which the save handler reports as missing rights.
        /// </summary>
        private async Task<bool> DoWeHaveRightsToTheSelectedClass(global::Cabinet.Portable.Enumerations.enumRights TheRight)
        {
            try
            {
                // Reuses the save's source so the overlay can cancel this request too.
                if ((CancelSource == null))
                {
                    CancelSource = new CancellationTokenSource();
                }

                var SensitivityList = await new global::Cabinet.Portable.clsFolder().GetFolderClassesAsync(App.ServerURL, App.Token, CancelSource.Token, CabinetID, TheRight);
                FolderSensitivityModel[] items = cmbFolderSensitivity.ItemsSource as FolderSensitivityModel[];
                int ClassID = items[cmbFolderSensitivity.SelectedIndex].ClassID;
                if ((SensitivityList.FirstOrDefault(i => i.ClassID == ClassID)) == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void ShowDatePickerButtonClicked(object sender, EventArgs ea)
        {
        }

        private void IndexValue_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void Handle_Unfocused(object sender, FocusEventArgs e)
        {
            var test = (sender as DatePicker).Date;
        }

        /// <summary>
        /// The button's BindingContext is the row's view model, so the choice is written straight
        /// into that index's Value.
        /// </summary>
        private async void btnPicker_Clicked(object sender, EventArgs e)
        {
            try
            {
                ExtendedButton btn = sender as ExtendedButton;
                FolderIndexViewModel FolderIdxVM = btn.BindingContext as FolderIndexViewModel;
                // An empty pick list only shows an alert.
                if (FolderIdxVM.PickListItems.Length == 0)
                {
                    await this.DisplayAlert(App.NameOfApp, "Pick list is empty.", "Ok");
                }
                else
                {
                    MyPickerPage PP = new MyPickerPage();
                    PP.ListItemSource = FolderIdxVM.PickListItems;
                    // The handler copies the chosen item's IndexText; nothing else about the item
                    // is kept.
                    PP.ItemSelected += (s) =>
                    {
                        FolderIdxVM.Value = (s as global::Cabinet.Portable.Models.IndexPickListItemModel).IndexText;
                    };

                    // Pushed without animation. Exceptions from any step in this handler are
                    // swallowed.
                    await this.Navigation.PushModalAsync(PP, false);
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Async void and called without await from OnAppearing, so callers cannot observe
        /// completion or errors. Progress shows only through the overlay and the final bindings.
        /// </summary>
        public async void PopulateFolderIndexes()
        {

            try
            {
                ViewTapOut.IsVisible = true;
                // Replaces the shared source, so a tap-out during loading cancels every request
                // started below.
                CancelSource = new CancellationTokenSource();

                List<Task> TaskList = new List<Task>();

                global::Cabinet.Portable.clsCabinet Cab = new global::Cabinet.Portable.clsCabinet();
                // Requests are started and collected in TaskList so they run at the same time,
                // then awaited together.
                var CabInfoTask = Cab.GetCabinetAsync(App.ServerURL, App.Token, CancelSource.Token, CabinetID);
                TaskList.Add(CabInfoTask);

                global::Cabinet.Portable.clsIndex CI = new global::Cabinet.Portable.clsIndex();

                bool IsDisplayOverridden = false;
                try
                {
                    // Awaited on its own while the cabinet request runs. A failure here only means
                    // the indexes are shown without the display override.
                    IsDisplayOverridden = await CI.IsIndexDisplayOverriddenAsync(App.ServerURL, App.Token, CancelSource.Token, CabinetID);
                }
                catch (Exception)
                {
                    IsDisplayOverridden = false;
                }

                var CabinetIndiciesTask = CI.GetIndiciesAsync(App.ServerURL, App.Token, CancelSource.Token, CabinetID);
                TaskList.Add(CabinetIndiciesTask);
                var PickListCollectionTask = CI.GetIndexPickFromListAsync(App.ServerURL, App.Token, CancelSource.Token, CabinetID);
                TaskList.Add(PickListCollectionTask);

                global::Cabinet.Portable.clsFolder Fol = new global::Cabinet.Portable.clsFolder();

                var FolderCreateSensitivityTask = Fol.GetFolderClassesAsync(App.ServerURL, App.Token, CancelSource.Token, CabinetID, global::Cabinet.Portable.Enumerations.enumRights.folderCreate);
                var FolderEditSensitivityTask = Fol.GetFolderClassesAsync(App.ServerURL, App.Token, CancelSource.Token, CabinetID, global::Cabinet.Portable.Enumerations.enumRights.folderEdit);

                TaskList.Add(FolderCreateSensitivityTask);
                TaskList.Add(FolderEditSensitivityTask);

                FolderModel FolderInfoForEdit = null;
                Task<FolderModel> FolderInfoForEditTask = null;

                // Stored folder values are fetched only when FolderID is positive.
                if (FolderID > 0)
                {
                    FolderInfoForEditTask = Fol.GetFolderAsync(App.ServerURL, App.Token, CancelSource.Token, CabinetID, FolderID);
                    TaskList.Add(FolderInfoForEditTask);
                }

                // If any task faults or is cancelled, WhenAll throws, the catch hides the overlay,
                // and the picker and index list stay unbound.
                await Task.WhenAll(TaskList.ToArray());

                if(FolderInfoForEditTask != null)
                {
                    FolderInfoForEdit = FolderInfoForEditTask.Result;
                }

                //Build the FolderSensitivity list from both tasks
                List<FolderSensitivityModel> SecurityClassList = new List<FolderSensitivityModel>();
                // The picker offers the union of create and edit classes, create classes first,
                // with duplicates dropped by ClassID. For example, create {1,2} and edit {2,3}
                // give 1, 2, 3.
                foreach (var item in FolderCreateSensitivityTask.Result)
                {
                    SecurityClassList.Add(item);
                }

                foreach (var item in FolderEditSensitivityTask.Result)
                {
                    //Do not add a duplicate
                    var HitCheck = SecurityClassList.FirstOrDefault(i => i.ClassID == item.ClassID);

                    if (HitCheck == null)
                    {
                        SecurityClassList.Add(item);
                    }
                }

                //Attach the FolderSensitivity list to the SensitivityPicker
                cmbFolderSensitivity.ItemsSource = SecurityClassList.ToArray();

                if (IsNew)
                {
                    // A new folder defaults to the first class the user may create folders in.
                    cmbFolderSensitivity.SelectedItem = FolderCreateSensitivityTask.Result[0];
                }
                else
                {
                    //Find the class object...
                    FolderSensitivityModel TargetSensitivity = SecurityClassList.FirstOrDefault(i => i.ClassID == FolderInfoForEdit.ClassID);
                    // An edit selects the class whose ClassID matches the folder's; if none
                    // matches, SelectedItem is set to null.
                    cmbFolderSensitivity.SelectedItem = TargetSensitivity;
                }

                FolderIndexes = new ObservableCollection<FolderIndexViewModel>();

                // Rows follow the order in which GetIndiciesAsync returns the indexes.
                foreach (var item in CabinetIndiciesTask.Result)
                {
                    string IndexValue = "";

                    if (!IsNew && FolderInfoForEdit != null)
                    {
                        // Edit mode takes the stored value keyed by IndexID, while new folders
                        // start blank.
                        IndexValue = FolderInfoForEdit.IndexList[item.IndexID];
                    }
                    else
                    {
                        IndexValue = "";
                    }

                    // PickListItems keeps only entries whose CabinetID and IndexID match this
                    // index, and PickListItemsAsString mirrors their texts for the dropdown.
                    FolderIndexViewModel FIVM = new FolderIndexViewModel
                    {
                        Name = item.Name,
                        IsNew = IsNew,
                        Value = IndexValue,
                        IndexModel = item,
                        IsIndexDisplayOverridden = IsDisplayOverridden,
                        PickListItemsAsString = new List<string>(),
                        PickListItems = PickListCollectionTask.Result.Where(i => i.CabinetID == item.CabinetID && i.IndexID == item.IndexID).ToArray()
                    };

                    foreach (var PLitem in FIVM.PickListItems)
                    {
                        //Populate the PickListItemsAsString property for the index Dropdown
                        FIVM.PickListItemsAsString.Add(PLitem.IndexText);
                    }

                    // The cabinet's unique index is marked with a leading "*" in its name and
                    // flagged with IsUniqueIndex.
                    if (item.IndexID == CabInfoTask.Result.UniqueIndex)
                    {
                        //Decorate the unique index for display
                        FIVM.Name = "*" + FIVM.Name;
                        FIVM.IsUniqueIndex = true;
                    }

                    FolderIndexes.Add(FIVM);
                }

                // The list is bound only after every row is built, so a failure partway leaves
                // whatever list was bound before.
                lstIndexItems.ItemsSource = FolderIndexes;
            }
            catch (Exception)
            {
                ViewTapOut.IsVisible = false;
            }
            finally
            {
                // Save is enabled after loading whether or not the load succeeded.
                btnSave.IsEnabled = true;
                ViewTapOut.IsVisible = false;
            }
        }

        #region CancelationToken

        /// <summary>
        /// Shared by the rights checks, load and save. Load and save replace it, the rights checks
        /// create one only if none exists, and the tap-out overlay cancels whichever is current.
        /// </summary>
        private CancellationTokenSource CancelSource;

        #endregion
    }
}
