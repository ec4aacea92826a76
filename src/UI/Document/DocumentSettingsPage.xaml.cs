/*
 * Shows and edits the document-list settings for one cabinet. The constructor starts an async load
 * that fetches that cabinet's tabs from the server, fills the tab and sort pickers, and then
 * copies stored settings into the controls. Saving writes the control values back to the settings
 * stores and to the App statics. The back button and the save button both save, and each sends
 * "DocumentSettingsPageClosed" only after a successful save. The stored last-used tab is keyed by
 * App.ConnectTo plus CabinetID, so loading and saving must build the key the same way.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.UI.Document{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentSettingsPage : ContentPage{
        /// <summary>
        /// Copied from the view model in the constructor. It picks which cabinet's tabs are fetched
        /// and which last-tab key is read and written.
        /// </summary>
        private int CabinetID = 0;
        public ViewModels.FolderViewModel FVM;

        public DocumentSettingsPage(ViewModels.FolderViewModel FVM){
            InitializeComponent();
            this.Style = (Style)Application.Current.Resources["DefaultPageStyle"];

            this.FVM = FVM;
            this.CabinetID = FVM.CabinetID;
            if (Device.RuntimePlatform == Device.iOS) {
                this.slUseIOSInternalPreviewer.IsVisible = true;
            }
            if (Device.RuntimePlatform == Device.Android) {
                this.slUseAndroidIntentToPreview.IsVisible = true;
            }
            // Async void, so the constructor returns before the tabs arrive. Errors are caught
            // inside the method and shown as alerts.
            this.LoadTabsAndLoadSettings();
        }
        private async void LoadTabsAndLoadSettings() {
            try{
                global::Cabinet.Portable.clsTab CT = new global::Cabinet.Portable.clsTab();
                // A default token is passed, so this request cannot be cancelled from this page.
                global::Cabinet.Portable.Models.TabModel[] TMs = await CT.GetTabsAsync(App.ServerURL, App.Token, default(System.Threading.CancellationToken), CabinetID);
                var tabs = new System.Collections.Generic.List<ViewModels.TabViewModel>();

                // Each server model is copied into a view model, keeping the server's order. That
                // order decides which tab gets SelectedIndex 0 as the fallback.
                for (int x = 0; x < TMs.Length; x++){
                    tabs.Add(new ViewModels.TabViewModel(){CabinetID = TMs[x].CabinetID, 
                                                           Description = TMs[x].Description, 
                                                           Name = TMs[x].Name, 
                                                             TabID = TMs[x].TabID,  
                                                          TabOrder = TMs[x].TabOrder});
                }
                this.pkTab.ItemsSource = tabs;

                this.txtPageSize.Text = Helpers.Settings.PageSizeForDocumentList.ToString();

                // The picker index itself is stored as SortDirectionForDocumentList (0 = Document
                // Title Ascending … 9 = Modify Datetime Descending). Reordering or inserting
                // entries changes the meaning of values that are already saved.
                this.pickerSortDirection.Items.Add("Document Title Ascending");
                this.pickerSortDirection.Items.Add("Document Title Descending");
                this.pickerSortDirection.Items.Add("Tabname Ascending");
                this.pickerSortDirection.Items.Add("Tabname Descending");
                this.pickerSortDirection.Items.Add("Original Datetime Ascending");
                this.pickerSortDirection.Items.Add("Original Datetime Descending");
                this.pickerSortDirection.Items.Add("Create Datetime Ascending");
                this.pickerSortDirection.Items.Add("Create Datetime Descending");
                this.pickerSortDirection.Items.Add("Modify Datetime Ascending");
                this.pickerSortDirection.Items.Add("Modify Datetime Descending");

                // This runs only after ItemsSource is set, because LoadSettings casts ItemsSource
                // back to the list to find the saved tab.
                this.LoadSettings();
            }
            catch (Exception ex){
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }
        private void LoadSettings() {
            /* This method is separate from the LoadTabsAndLoadSettings method to allow for a refresh of the settings variables, thus the separate load of All the Tabs */
            try{
                // The key combines the connection, the cabinet and a suffix, for example ConnectTo
                // "A" and cabinet 12 give "A12LastTabID". Each connection and cabinet therefore
                // remembers its own tab.
                string lastUsedTabSetting = App.ConnectTo + CabinetID.ToString() + "LastTabID";
                // Returns 0 when nothing has been saved yet. Then no tab matches unless one has
                // TabID 0, and the first tab is selected.
                int lastUsedTabID = Plugin.Settings.CrossSettings.Current.GetValueOrDefault(lastUsedTabSetting, 0);
                var TabsList = this.pkTab.ItemsSource as System.Collections.Generic.List<ViewModels.TabViewModel>;
                var LastUsedTab = TabsList.FirstOrDefault(i => i.TabID == lastUsedTabID);
                if (LastUsedTab == null){
                    this.pkTab.SelectedIndex = 0;
                }else{
                    this.pkTab.SelectedItem = LastUsedTab;
                }
                this.txtPageSize.Text = Helpers.Settings.PageSizeForDocumentList.ToString();
                this.pickerSortDirection.SelectedIndex = Helpers.Settings.SortDirectionForDocumentList;
                this.switchShowDocumentBreadCrumbs.IsToggled = Helpers.Settings.DocumentBreadCrumbsIsVisible;

                this.txtMegabyteWarning.Text = App.MaxMBLimitForDownloads.ToString();
                this.lblWarningMessage.Text = "Show warning message for documents over " + App.MaxMBLimitForDownloads.ToString() + " MB.";
                this.switchFileSizeDownloadWarningEnabled.IsToggled = App.MessageForDownloadOverageIsEnabled;
                // This mirrors the Toggled handler so that the limit field starts enabled or
                // disabled to match the stored switch state.
                this.txtMegabyteWarning.IsEnabled = this.switchFileSizeDownloadWarningEnabled.IsToggled;
                this.lblWarningMessage.IsEnabled = this.switchFileSizeDownloadWarningEnabled.IsToggled;

                if (Device.RuntimePlatform == Device.iOS) {
                    this.slUseIOSInternalPreviewer.IsVisible = true;
                    this.switchUseIOSInternalPreviewer.IsToggled = Helpers.Settings.UseIosInternalPreviewer;
                }
                if (Device.RuntimePlatform == Device.Android) {
                    this.slUseAndroidIntentToPreview.IsVisible = true;
                    this.switchUseAndroidIntentToPreview.IsToggled = Helpers.Settings.UseAndroidIntentToPreview;
                }
            }
            catch (Exception ex) {
                // This method is synchronous, so the alert is started but not awaited.
                this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }
        private bool SaveSettings() {
            var isSaved = false;
            try{
                int tempPageSize = -1;
                // A failed parse leaves 0, so "abc" or an empty field becomes 0 and is rejected
                // below as an invalid page size.
                int.TryParse(this.txtPageSize.Text, out tempPageSize);
                if (tempPageSize < 1){
                    throw new Exception("Page size is not valid.");
                }
                var TabsList = this.pkTab.ItemsSource as System.Collections.Generic.List<ViewModels.TabViewModel>;
                // SelectedIndex is -1 when nothing is selected, and indexing with it throws. The
                // catch below turns that into an alert, and the method returns false.
                var TMV = TabsList[this.pkTab.SelectedIndex];
                string lastUsedTabSetting = App.ConnectTo + CabinetID.ToString() + "LastTabID";
                // The tab, sort and page-size values are written before the download-limit check.
                // If that check throws, these values stay saved even though false is returned.
                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue(lastUsedTabSetting, TMV.TabID);

                Helpers.Settings.SortDirectionForDocumentList = this.pickerSortDirection.SelectedIndex;

                Helpers.Settings.PageSizeForDocumentList = tempPageSize;

                Helpers.Settings.DocumentBreadCrumbsIsVisible = this.switchShowDocumentBreadCrumbs.IsToggled;

                if (string.IsNullOrWhiteSpace(this.txtMegabyteWarning.Text)){
                    throw new Exception("Download limit is not valid.");
                }
                // Convert.ToInt32 throws on non-numeric text or overflow. The catch shows the
                // message and the save returns false.
                Helpers.Settings.MaxSizeForDownloadMessageMb = Convert.ToInt32(this.txtMegabyteWarning.Text);
                Helpers.Settings.MessageForDownloadOverageIsEnabled = this.switchFileSizeDownloadWarningEnabled.IsToggled;
                // The App statics are updated as well, so the rest of the running app sees the new
                // limit without reading the settings again.
                App.MaxMBLimitForDownloads = Convert.ToInt32(this.txtMegabyteWarning.Text);
                App.MessageForDownloadOverageIsEnabled = this.switchFileSizeDownloadWarningEnabled.IsToggled;

                if (Device.RuntimePlatform == Device.iOS) {
                    Helpers.Settings.UseIosInternalPreviewer = this.switchUseIOSInternalPreviewer.IsToggled;
                }
                if (Device.RuntimePlatform == Device.Android) {
                    Helpers.Settings.UseAndroidIntentToPreview = this.switchUseAndroidIntentToPreview.IsToggled;
                }

                isSaved = true;
            }catch (Exception ex) {
                this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            return isSaved;
        }
        private void switchFileSizeDownloadWarningEnabled_Toggled(object sender, ToggledEventArgs e) {
            try{
                var item = sender as Switch;
                // The limit field and its label are enabled only while warnings are switched on.
                this.txtMegabyteWarning.IsEnabled = item.IsToggled;
                this.lblWarningMessage.IsEnabled = item.IsToggled;
            }
            catch(Exception) {
            }
        }
        private void txtMegabyteWarning_TextChanged(object sender, TextChangedEventArgs e) {
            var item = sender as Common.TextBox;
            // Blank text is left alone so the user can clear the field while typing. SaveSettings
            // then rejects a blank value.
            if (!string.IsNullOrWhiteSpace(item.Text))
            {
                int iTest = -99;
                int.TryParse(item.Text, out iTest);
                // Zero, negative, non-numeric or overflowing input all end up here, because a
                // failed parse leaves 0. For example "-3" resets the field to "5". Setting Text
                // raises this handler again with "5", which passes.
                if (iTest <= 0)
                {
                    iTest = 5;
                    item.Text = "5"; //Set default
                }
                this.lblWarningMessage.Text = string.Format("Show warning message for documents over {0} MB.", iTest);
            }
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the page stays open with the error alert
            // until the settings are valid.
            if (this.SaveSettings() == false)
            {
                return true;
            }
            MessagingCenter.Send<UI.Document.DocumentSettingsPage>(this, "DocumentSettingsPageClosed");
            return base.OnBackButtonPressed();
        }
        private async void btnSaveSelectionAndBack_Clicked(object sender, EventArgs e){
            if (this.SaveSettings()){
                // Listeners are notified before the modal pop starts, and only when the save
                // succeeded.
                MessagingCenter.Send<UI.Document.DocumentSettingsPage>(this, "DocumentSettingsPageClosed");
                await this.Navigation.PopModalAsync();
            }
        }
        private async void btnDocumentUploadTest_Clicked(object sender, EventArgs e) {
            try{
                // The same folder view model is handed to the pushed upload test page.
                await Navigation.PushModalAsync(new UI.Document.DocumentUploadTest(this.FVM));
            }
            catch (Exception){
            }
        }
    }
}
