/*
 * Shows and stores the folder list options for one cabinet: sort index, reference index, search
 * type, page size, sort direction and breadcrumb visibility. The constructor starts an async load
 * that fetches the cabinet's indexes from the server, fills every picker with defaults taken from
 * the cabinet model, and then lays stored settings over them. Leaving through the back button or
 * the save button calls SaveSettings first, and a failed save keeps the page open. Sort and
 * reference index IDs are kept per connection and cabinet, while the other options go to shared
 * Settings values. Closing the page sends "FolderSettingsPageClosed" through MessagingCenter.
 */
using Cabinet.Portable;
using Cabinet.Portable.Models;
using IxbeLio.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;
using Plugin.Settings;

namespace IxbeLio.UI.Folder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FolderSettingsPage : ContentPage
    {
        /// <summary>
        /// Picker item for a search type, where DataName is the shown text and DataValue1 is the
        /// command prefix; ToString returns DataName so a picker falling back to ToString shows the
        /// readable name.
        /// </summary>
        class clsSearchTypeClass : CommonTwoItemModel
        {
            public override string ToString()
            {
                return DataName;
            }
        }

        /// <summary>
        /// Source of the CabinetID used in the setting keys and of the DefaultIndex and
        /// ReferenceIndex used for the first selections.
        /// </summary>
        CabinetModel CabinetMdl;
        public FolderSettingsPage(CabinetModel CabinetMdl)
        {
            InitializeComponent();

            this.Style = (Style)Application.Current.Resources["DefaultPageStyle"];

            this.CabinetMdl = CabinetMdl;
            // The load is async void and is not awaited, so the constructor returns before the
            // pickers are filled and the page can appear empty until the server replies.
            LoadCabinetIndexesAndSearchTypes();

        } //ctor

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the page stays open after a failed save
            // and the alert can be read.
            if (SaveSettings() == false) return true;

            // OnDisappearing sends the same message again, so a subscriber can receive it twice
            // for one close.
            MessagingCenter.Send<FolderSettingsPage>(this, "FolderSettingsPageClosed");

            return base.OnBackButtonPressed();
        }

        async void btnSaveSelectionAndBack_Clicked(object sender, EventArgs e)
        {
            if (SaveSettings() == false) return;

            MessagingCenter.Send<FolderSettingsPage>(this, "FolderSettingsPageClosed");

            await Navigation.PopModalAsync();
        }

        public async void LoadCabinetIndexesAndSearchTypes()
        {
            try
            {
                // If the fetch throws, the catch shows an alert, the pickers stay empty and
                // LoadSettings is not reached.
                List<IndiciesModel> lstIndicies = await new clsIndex().GetIndiciesAsync(App.ServerURL, App.Token, default, CabinetMdl.CabinetID);
                // The sort picker offers only the first ten indexes while the reference picker
                // offers them all; with 15 indexes, the last five can be picked only as reference.
                List<IndiciesModel> lstPreFolderSortIndicies = new List<IndiciesModel>(lstIndicies.Take(10));

                pkFolderSortIndex.ItemsSource = lstPreFolderSortIndicies;
                pkFolderReferenceIndex.ItemsSource = lstIndicies;

                // The cabinet's own default index is applied first, if the sort picker offers it.
                // Stored per-cabinet settings then override it in LoadSettings.
                var modelSortIndex = lstPreFolderSortIndicies.FirstOrDefault(i => i.IndexID == CabinetMdl.DefaultIndex);
                // A default index outside the first ten is not offered, so the first item is
                // chosen instead.
                if (modelSortIndex == null)
                {
                    pkFolderSortIndex.SelectedIndex = 0;
                }
                else
                {
                    pkFolderSortIndex.SelectedItem = modelSortIndex;
                }

                var modelReferenceIndex = lstIndicies.FirstOrDefault(i => i.IndexID == CabinetMdl.ReferenceIndex);
                if (modelReferenceIndex == null)
                {
                    pkFolderReferenceIndex.SelectedIndex = 0;
                }
                else
                {
                    pkFolderReferenceIndex.SelectedItem = modelReferenceIndex;
                }

                // Each DataValue1 is the string saved to Settings, and LoadSettings matches on it
                // to restore the choice.
                List<clsSearchTypeClass> lstSearchType = new List<clsSearchTypeClass>()
                {
                    new clsSearchTypeClass(){ DataName = "Contains" , DataValue1="cmd:like:contains:"},
                    new clsSearchTypeClass(){ DataName = "Starts With" , DataValue1="cmd:like:startswith:"}
                };

                pkSearchType.ItemsSource = lstSearchType;
                pkSearchType.SelectedIndex = 0;

                // Only a fallback, because LoadSettings replaces it unless the stored page size is
                // -1.
                txtPageSize.Text = "50";

                // The order matters: SaveSettings and LoadSettings treat position 0 as Ascending
                // and 1 as Descending, and LoadSettings makes the only selection here.
                pickerSortDirection.Items.Add("Ascending");
                pickerSortDirection.Items.Add("Descending");

                //Lastly while all is fine, load settings if any
                LoadSettings();

            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Returns true only when every value was written; any exception shows an alert and returns
        /// false, which callers use to stay on the page.
        /// </summary>
        bool SaveSettings()
        {
            var rtnValue = false;
            try
            {
                int ipageSize;
                // A failed parse leaves 0, so empty or non-numeric text such as "abc" fails the
                // check below like "0" or "-5" does.
                int.TryParse(txtPageSize.Text, out ipageSize);
                if (ipageSize < 1) throw new Exception("Page size is not valid.");

                var SortIndexs = pkFolderSortIndex.ItemsSource as List<IndiciesModel>;
                var ReferenceIndexs = pkFolderReferenceIndex.ItemsSource as List<IndiciesModel>;
                var searchTypes = pkSearchType.ItemsSource as List<clsSearchTypeClass>;
                // With nothing selected, SelectedIndex is -1 and the list indexer throws, which is
                // caught and shown as an alert.
                IndiciesModel modelSortIndex = SortIndexs[pkFolderSortIndex.SelectedIndex];
                IndiciesModel modelReferenceIndex = ReferenceIndexs[pkFolderReferenceIndex.SelectedIndex];
                clsSearchTypeClass modelSearchType = searchTypes[pkSearchType.SelectedIndex];
                string strSortDirection = "Ascending";
                // Every value other than 1, including -1 for no selection, is saved as Ascending.
                if (pickerSortDirection.SelectedIndex == 1) strSortDirection = "Descending";

                // The key joins App.ConnectTo, the cabinet ID and a suffix, so each connection and
                // cabinet pair keeps its own choice; LoadSettings must build the same key.
                string settingNameSortIndex = $"{App.ConnectTo}{CabinetMdl.CabinetID}SortIndexID";
                CrossSettings.Current.AddOrUpdateValue(settingNameSortIndex, modelSortIndex.IndexID);

                string settingNameReferenceIndex = $"{App.ConnectTo}{CabinetMdl.CabinetID}ReferenceIndexID";
                CrossSettings.Current.AddOrUpdateValue(settingNameReferenceIndex, modelReferenceIndex.IndexID);

                //Save search type command
                Settings.SearchTypeForFolderList = modelSearchType.DataValue1;
                //Save Page Size
                Settings.PageSizeForFolderList = ipageSize;
                //Save Sort direction
                Settings.SortDirectionForFolderList = strSortDirection;
                //Show folder breadcrumbs
                Settings.FolderBreadCrumbsIsVisible = switchShowFolderBreadCrumbs.IsToggled;

                rtnValue = true;
            }
            catch (Exception ex)
            {
                // The alert is not awaited, so false is returned at once while the alert is still
                // open.
                DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            return rtnValue;
        }

        void LoadSettings()
        {
            try
            {
                string settingNameSortIndex = $"{App.ConnectTo}{CabinetMdl.CabinetID}SortIndexID";
                // -1 means nothing was saved, and then the cabinet default chosen earlier stays; a
                // saved ID that no longer exists falls back to the first item, not to the default.
                int intSortIndexIdForSettingValue = CrossSettings.Current.GetValueOrDefault(settingNameSortIndex, -1);
                if (intSortIndexIdForSettingValue != -1)
                {
                    var modelSortIndex = (pkFolderSortIndex.ItemsSource as List<IndiciesModel>).FirstOrDefault(i => i.IndexID == intSortIndexIdForSettingValue);
                    if (modelSortIndex == null)
                    {
                        pkFolderSortIndex.SelectedIndex = 0;
                    }
                    else
                    {
                        pkFolderSortIndex.SelectedItem = modelSortIndex;
                    }
                }

                string settingNameReferenceIndex = $"{App.ConnectTo}{CabinetMdl.CabinetID}ReferenceIndexID";
                int intReferenceIndexIdForSettingValue = CrossSettings.Current.GetValueOrDefault(settingNameReferenceIndex, -1);
                if (intReferenceIndexIdForSettingValue != -1)
                {
                    var modelReferenceIndex = (pkFolderReferenceIndex.ItemsSource as List<IndiciesModel>).FirstOrDefault(i => i.IndexID == intReferenceIndexIdForSettingValue);
                    if (modelReferenceIndex == null)
                    {
                        pkFolderReferenceIndex.SelectedIndex = 0;
                    }
                    else
                    {
                        pkFolderReferenceIndex.SelectedItem = modelReferenceIndex;
                    }
                }

                //Load search type command
                var modelSearchType = (pkSearchType.ItemsSource as List<clsSearchTypeClass>).FirstOrDefault(i => i.DataValue1 == Settings.SearchTypeForFolderList);
                // An unknown or unset stored command selects the first option, Contains.
                if (modelSearchType == null)
                {
                    pkSearchType.SelectedIndex = 0;
                }
                else
                {
                    pkSearchType.SelectedItem = modelSearchType;
                }
                //Load Page Size
                var intPageSize = Settings.PageSizeForFolderList;
                // -1 means unset and keeps the default of 50 filled in earlier.
                if (intPageSize != -1)
                {
                    txtPageSize.Text = intPageSize.ToString();
                }
                //Load Sort direction
                if (Settings.SortDirectionForFolderList == "Ascending")
                {
                    // Only the exact text "Ascending" selects position 0; any other stored value,
                    // unset ones included, selects Descending.
                    pickerSortDirection.SelectedIndex = 0;
                }
                else
                {
                    pickerSortDirection.SelectedIndex = 1;
                }
                //Load Folder breadcrumbs switch
                switchShowFolderBreadCrumbs.IsToggled = Settings.FolderBreadCrumbsIsVisible;
            }
            catch (Exception ex)
            {
                DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Runs whenever the page disappears, so the close message is sent here even when the
            // page leaves without the save path.
            MessagingCenter.Send<FolderSettingsPage>(this, "FolderSettingsPageClosed");
        }

    } // class
} //namespace
