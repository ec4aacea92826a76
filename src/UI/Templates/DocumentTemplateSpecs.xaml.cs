/*
 * Shows three pickers for a document built from a template: tab, sensitivity class and retention,
 * filled from Cabinet.Portable server calls made with App.ServerURL and App.Token. The constructor
 * loads nothing; callers await LoadAllItems, which starts only the loads whose picker has no
 * ItemsSource yet and runs them together. The tab load and the template-data fetch share one task,
 * so the template's tab preselect waits for the tab list. Sensitivity or retention presets from
 * the template view model can lock their picker, and the public properties read or set selections
 * by position or ID in each ItemsSource.
 */
using IxbeLio.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.UI.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentTemplateSpecs : ContentView
    {
        /// <summary>
        /// Cabinet scope for the tab, sensitivity and template queries.
        /// </summary>
        int CabinetID { get; set; }
        /// <summary>
        /// Used only by the template data fetch.
        /// </summary>
        int FolderID { get; set; }
        /// <summary>
        /// Preferred tab, applied only when the template lists more than one tab.
        /// </summary>
        int SetTabToID { get; set; }
        DocumentTemplateViewModel TemplateVM { get; set; }
        public DocumentTemplateViewModel GetTemplateVM => TemplateVM;
        /// <summary>
        /// Filled by LoadTemplateInformation; its Tabs list drives the tab preselect.
        /// </summary>
        public global::Cabinet.Portable.Models.TemplateModel.DocumentSegments DocumentSegmentsMdl { get; set; }
        /// <summary>
        /// Only stores the IDs and view model; the pickers stay empty until LoadAllItems is
        /// awaited.
        /// </summary>
        public DocumentTemplateSpecs(int CabinetID, int FolderID, int SetTabToID, DocumentTemplateViewModel TemplateVM)
        {
            InitializeComponent();
            Style = (Style)Application.Current.Resources["DefaultPageStyle"];

            this.CabinetID = CabinetID;
            this.FolderID = FolderID;
            this.SetTabToID = SetTabToID;
            this.TemplateVM = TemplateVM;
        }

        public async Task LoadAllItems()
        {
            try
            {
                // A picker still without an ItemsSource, for example after a failed fetch, is
                // loaded again on the next call, while a loaded picker is skipped.
                var processList = new List<Task>();
                if(cmbTabs.ItemsSource == null)
                {
                    // LoadTabs is started but not awaited here, so its task can be handed to
                    // LoadTemplateInformation, which fetches template data concurrently and awaits
                    // this same task before preselecting.
                    var TabsLoaded = LoadTabs();
                    processList.Add(TabsLoaded);
                    processList.Add(LoadTemplateInformation(TabsLoaded));
                }
                if(cmbSensitivity.ItemsSource == null)
                {
                    processList.Add(LoadSensitivity(TemplateVM.DocumentSecurityID));
                }
                if (cmbRetention.ItemsSource == null)
                {
                    processList.Add(LoadRetention(TemplateVM.RetentionID));
                }
                await Task.WhenAll(processList.ToArray());
            }
            catch (Exception ex) { }
        }

        async Task LoadTabs()
        {
            try
            { 
                var tabs = new List<global::Cabinet.Portable.Models.TabModel>(
                    await new global::Cabinet.Portable.clsTab().GetTabsAsync(App.ServerURL, App.Token, default, CabinetID));

                // Removes only the first tab named "all", compared in any case and ignoring
                // surrounding spaces, so " All " goes but "All Files" stays; the break is needed
                // because removing from the list being enumerated would make the next step of the
                // loop throw.
                foreach (var itm in tabs)
                {
                    if (itm.Name.ToLower().Trim() == "all")
                    {
                        tabs.Remove(itm);
                        break;
                    }
                }

                // The JSON round trip copies each TabModel into a TabViewModel by matching
                // property names, so only properties present on both types keep their values.
                var list = Newtonsoft.Json.JsonConvert.DeserializeObject(Newtonsoft.Json.JsonConvert.SerializeObject(tabs),
             typeof(List<TabViewModel>)) as List<TabViewModel>;

                cmbTabs.ItemsSource = list;
                // tabs and list have the same count, so index 0 is set only when at least one tab
                // remains after the removal.
                if ((tabs?.Count() ?? 0) > 0)
                    cmbTabs.SelectedIndex = 0;
            }
            catch (Exception ex) { }
        }

        async Task LoadSensitivity(int SelectSecurityID)
        {
            try
            {
                // An empty class list leaves ItemsSource null, so LoadAllItems fetches sensitivity
                // again next time.
                var list = await new global::Cabinet.Portable.clsDocument().GetDocumentsClassesAsync(App.ServerURL, App.Token, default, CabinetID, global::Cabinet.Portable.Enumerations.enumRights.DocumentSecurity);
                if (list.Count != 0)
                {
                    cmbSensitivity.ItemsSource = list;
                    if (SelectSecurityID <= 0)
                    {
                        if ((list?.Count() ?? 0) > 0)
                            cmbSensitivity.SelectedIndex = 0;
                    }
                    else
                    {
                        // A preset matches only an entry with TypeID 1. If nothing matches, the
                        // first class is selected and the picker stays enabled, as for retention.
                        var sel = list.FirstOrDefault(i => i.ClassID == SelectSecurityID && i.TypeID == 1);    
                        if(sel != null)
                        {
                            cmbSensitivity.SelectedItem = sel;
                            // A matched preset locks the picker unless it is class 0 or described
                            // as "non sensitive" (trimmed, any case); because the preset is
                            // positive in this branch, only the description test can keep it
                            // enabled.
                            if(sel.ClassID == 0 || sel.Description.ToLower().Trim() == "non sensitive")
                                cmbSensitivity.IsEnabled = true;
                            else
                                cmbSensitivity.IsEnabled = false;
                        }
                        else
                        {
                            cmbSensitivity.SelectedIndex = 0;
                        }

                    }
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Runs alongside LoadTabs and waits for it before the template's tab preselect, so the
        /// preselect is not overwritten by index 0 from LoadTabs.
        /// </summary>
        async Task LoadTemplateInformation(Task TabsLoaded)
        {
            try
            {
                // The extension is sent with its dots removed, so ".docx" goes as "docx"; this
                // fetch overlaps the tab fetch started in LoadTabs.
                DocumentSegmentsMdl = await new global::Cabinet.Portable.clsTemplate().GetTemplateDataSetAsync(App.ServerURL, App.Token, default, TemplateVM.TemplateID, CabinetID, FolderID, 0, TemplateVM.ManagerType, TemplateVM.TemplateExtensionName.Replace(".", ""), AcceptRemarks: false);
                await TabsLoaded;
                // Without a tab list or any template tab, the index-0 choice made by LoadTabs
                // stands.
                if (cmbTabs.ItemsSource != null && DocumentSegmentsMdl.Tabs != null && DocumentSegmentsMdl.Tabs.Count > 0)
                {
                    // A template with exactly one tab forces that tab, ignoring SetTabToID; with
                    // several tabs SetTabToID wins when positive, otherwise the template's first
                    // tab is used. For template tabs 7 and 9, SetTabToID 9 selects 9 and
                    // SetTabToID 0 selects 7. An ID missing from the picker keeps the earlier
                    // selection.
                    if(DocumentSegmentsMdl.Tabs?.Count == 1)
                    {
                        var getTab = (cmbTabs.ItemsSource as List<TabViewModel>).FirstOrDefault(i => i.TabID == DocumentSegmentsMdl.Tabs[0].TabID);
                        if (getTab != null)
                        {
                            cmbTabs.SelectedItem = getTab;
                        }
                    }
                    else if(SetTabToID > 0)
                    {
                        var getTab = (cmbTabs.ItemsSource as List<TabViewModel>).FirstOrDefault(i => i.TabID == SetTabToID);
                        if (getTab != null)
                        {
                            cmbTabs.SelectedItem = getTab;
                        }
                    }
                    else 
                    {
                        var getTab = (cmbTabs.ItemsSource as List<TabViewModel>).FirstOrDefault(i => i.TabID == DocumentSegmentsMdl.Tabs[0].TabID);
                        if (getTab != null)
                        {
                            cmbTabs.SelectedItem = getTab;
                        }
                    }
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Unlike sensitivity, any non-null result is assigned even when empty, so an empty
        /// retention list is not fetched again by LoadAllItems.
        /// </summary>
        async Task LoadRetention(int SelectRetentionIDOnLoad = 0)
        {
            try
            {
                var result = await new global::Cabinet.Portable.clsDocument().GetDocumentsRetentionAsync(App.ServerURL, App.Token, default);
                cmbRetention.ItemsSource = result;
                if ((result?.Count() ?? 0) > 0)
                {
                    // Only 0 means no preset; a negative ID goes through the lookup and, when
                    // unmatched, falls back to the enabled first entry.
                    if(SelectRetentionIDOnLoad == 0)
                    {
                        cmbRetention.IsEnabled = true;
                        cmbRetention.SelectedIndex = 0;
                    }
                    else
                    {
                        var getSelect = result.FirstOrDefault(i => i.RetentionID == SelectRetentionIDOnLoad);
                        if(getSelect!= null)
                        {
                            cmbRetention.SelectedItem = getSelect;
                            // A matched preset locks the picker unless it is retention 0 or the
                            // "none" entry (trimmed, any case), so a preset retention period
                            // cannot be changed by the user.
                            if(getSelect.RetentionID == 0 || getSelect.Description.ToLower().Trim() == "none")
                                cmbRetention.IsEnabled = true;
                            else
                                cmbRetention.IsEnabled = false;
                        }
                        else
                        {
                            cmbRetention.IsEnabled = true;
                            cmbRetention.SelectedIndex = 0;
                        }
                       
                    }
                }
            }
            catch (Exception ex) { }
        }
        // Tab
        public int TabID
        {
            // Reads the item at SelectedIndex; with no list or no selection (index -1) the access
            // throws, and the exception is passed on to the caller.
            get
            {
                try
                {
                    var selTab = (cmbTabs.ItemsSource as List<TabViewModel>)[cmbTabs.SelectedIndex];
                    return selTab.TabID;
                }
                catch (Exception ex) { throw ex; }
            }
            // An ID not in the list, or a picker not yet loaded, leaves the selection unchanged
            // without error.
            set
            {
                try
                {
                    var getSelect = (cmbTabs.ItemsSource as List<TabViewModel>).FirstOrDefault(i => i.TabID == value);
                    if (getSelect != null)
                    {
                        cmbTabs.SelectedItem = getSelect;
                    }
                }
                catch (Exception ex) { }
            }
        }

        public string TabName
        {
            // Returns an empty string instead of throwing when the tab picker is unloaded or has
            // nothing selected.
            get
            {
                try
                {
                    return (cmbTabs.ItemsSource as List<TabViewModel>)[cmbTabs.SelectedIndex].Name;
                }
                catch (Exception ex) { return ""; }
            }
        }
        public int RetentionID
        {
            // No guard here: reading before LoadRetention has filled and selected the picker
            // throws, and RetentionName behaves the same.
            get
            {
                return (cmbRetention.ItemsSource as List<global::Cabinet.Portable.Models.RetentionModel>)[cmbRetention.SelectedIndex].RetentionID;
            }
            // Selecting through this setter does not change IsEnabled, so a picker locked by a
            // preset stays locked.
            set
            {
                try
                {
                    var getSelect = (cmbRetention.ItemsSource as List<global::Cabinet.Portable.Models.RetentionModel>).FirstOrDefault(i => i.RetentionID == value);
                    if (getSelect != null)
                    {
                        cmbRetention.SelectedItem = getSelect;
                    }
                }
                catch (Exception ex) { }
            }
        }

        public string RetentionName
        {
            get
            {
                return (cmbRetention.ItemsSource as List<global::Cabinet.Portable.Models.RetentionModel>)[cmbRetention.SelectedIndex].Description;
            }
        }
        public int SecurityID
        {
            get
            {
                // Throws like RetentionID when the sensitivity picker is unloaded or has no
                // selection; SecurityName shares this.
                return (cmbSensitivity.ItemsSource as List<global::Cabinet.Portable.Models.RightsModel>)[cmbSensitivity.SelectedIndex].ClassID;
            }
            set
            {
                // Unlike the other setters there is no catch, so setting this before the
                // sensitivity list is loaded throws from FirstOrDefault on a null source; an
                // unknown ID is ignored.
                var getSelect = (cmbSensitivity.ItemsSource as List<global::Cabinet.Portable.Models.RightsModel>).FirstOrDefault(i => i.ClassID == value);
                if (getSelect != null)
                {
                    cmbSensitivity.SelectedItem = getSelect;
                }
            }
        }
        public string SecurityName
        {
            get
            {
                return (cmbSensitivity.ItemsSource as List<global::Cabinet.Portable.Models.RightsModel>)[cmbSensitivity.SelectedIndex].Description;
            }
        }
    }
}
