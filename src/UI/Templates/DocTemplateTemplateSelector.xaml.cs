/*
 * A Xamarin.Forms view that fetches document templates from the server, turns them into
 * DocumentTemplateViewModel items for its list, filters them by name from a search box and raises
 * TemplateSelected when one is tapped. LoadTemplates must run first, because it fills both the
 * shown list and the unfiltered copy that DoSearch filters. The host attaches and detaches the
 * search box's handlers through AddHandlers and RemoveHandlers. Errors while loading, searching or
 * tapping are caught and dropped, and the list stays as it was.
 */
using IxbeLio.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IxbeLio.UI.Templates
{
    public partial class DocTemplateTemplateSelector : ContentView
    {
        /// <summary>
        /// Holds the full result of the last successful LoadTemplates. Searches filter this list,
        /// not the items on screen, so clearing the search text brings every template back. It is
        /// null until a load succeeds.
        /// </summary>
        List<DocumentTemplateViewModel> UnfilteredDisplayTemplates;

        public DocTemplateTemplateSelector()
        {
            InitializeComponent();

            this.Style = (Application.Current.Resources["DefaultPageStyle"] as Style);
            // Runs after the style is applied, so the list picks up the background this view has
            // at that point.
            this.lstTemplates.BackgroundColor = this.BackgroundColor;
        }

        public void AddHandlers()
        {
            txtSearch.AddHandlers();
        }

        public void RemoveHandlers()
        {
            txtSearch.RemoveHandlers();
        }

        private void Handle_SearchPressed()
        {
            DoSearch();
        }

        private void Handle_SearchTextChanged(TextChangedEventArgs e)
        {
            DoSearch();
        }

        void DoSearch()
        {
            try
            {
                // Matches a substring of TemplateName without regard to case, so "inv" matches
                // "Invoice". Empty search text matches every item. If no templates are loaded yet,
                // the exception is swallowed and the list is left unchanged.
                lstTemplates.ItemsSource = UnfilteredDisplayTemplates.Where(item => item.TemplateName.ToLower().Contains(txtSearch.Text.ToLower()));
                lstTemplates.Focus();
            }
            catch (Exception ex)
            {

            }
        }

        //Public Interface
        #region Public Interface

        public delegate void TemplateSelectedEventHandler(DocumentTemplateViewModel TemplateVM);
        public event TemplateSelectedEventHandler TemplateSelected;

        public Boolean AreTemplatesLoaded
        {
            get
            {
                // Returns true once any ItemsSource has been set, even an empty one.
                if (lstTemplates.ItemsSource == null)
                    return false;
                else
                    return true;
            }
        }
        public async Task LoadTemplates(bool IsNew, int CabinetID, string DocumentFileExtension = "")
        {
            try
            {
                //Get Extensions and Managers - We need the list as we are polymorphing Templates in an Add
                global::Cabinet.Portable.clsManagers Mgrs = new global::Cabinet.Portable.clsManagers();
                // Only the existing-document branch uses the extension and manager lookups. They
                // turn a template's first-listed IDs into names.
                List<global::Cabinet.Portable.Models.ExtensionModel> Extensions = await Mgrs.GetExtensionsAsync(App.ServerURL, App.Token);
                List<global::Cabinet.Portable.Models.ManagerModel> Managers = await Mgrs.GetManagersAsync(App.ServerURL, App.Token);

                //Here we cast to view models as the view is bound to those
                global::Cabinet.Portable.clsTemplate gt = new global::Cabinet.Portable.clsTemplate();
                List<DocumentTemplateViewModel> DisplayTemplates = new List<DocumentTemplateViewModel>();

                // For a new document, every template comes back together with a separate
                // Extensions list that is linked by TemplateID. For an existing document, only
                // templates for DocumentFileExtension are fetched.
                if (IsNew)
                {
                    //Get Templates for All Extensions
                    global::Cabinet.Portable.Models.TemplateModel.Document GetTemplateResponse = await gt.GetTemplatesAsync(App.ServerURL, App.Token, CancellationToken.None, CabinetID, false);
                    foreach (global::Cabinet.Portable.Models.TemplateModel.Document.Template item in GetTemplateResponse.Templates)
                    {
                        // The first extension entry with the same TemplateID supplies the manager,
                        // extension, retention and security values. If a template has no entry, e
                        // is null, and the catch ends the load without updating the list.
                        global::Cabinet.Portable.Models.TemplateModel.Document.Extension e = GetTemplateResponse.Extensions.FirstOrDefault(i => (i.TemplateID == item.TemplateID));

                        DisplayTemplates.Add((new DocumentTemplateViewModel()
                        {
                            TemplateName = item.Description,
                            TemplateID = item.TemplateID,
                            TemplateManagerName = e.ManagerName,
                            TemplateExtensionName = e.ExtensionName,
                            ManagerType = e.Type,
                            ManagerID = e.ManagerID,
                            ExtensionID = e.ExtensionID,
                            RetentionID = e.RetentionID,
                            DocumentSecurityID = e.SecurityID
                        }));
                    }
                }
                else
                {
                    //Get Templates for the same extension as this document - if the user wants a different extension then they will need to delete the document.
                    List<global::Cabinet.Portable.Models.TemplateModel.Document.Template> Templates = await gt.GetTemplatesAsync(App.ServerURL, App.Token, CancellationToken.None, CabinetID, DocumentFileExtension);
                    foreach (global::Cabinet.Portable.Models.TemplateModel.Document.Template item in Templates)
                    {
                        // The manager name, manager type and extension name are looked up from the
                        // template's first-listed IDs. An ID that is missing from the lookups
                        // throws, and the whole load is abandoned.
                        DisplayTemplates.Add((new DocumentTemplateViewModel()
                        {
                            TemplateName = item.Description,
                            TemplateID = item.TemplateID,
                            TemplateManagerName = Managers.FirstOrDefault(i => (i.ManagerID == item.FirstListedManagerID)).Name,
                            TemplateExtensionName = Extensions.FirstOrDefault(i => (i.ExtensionID == item.FirstListedExtensionID)).Extension,
                            ManagerType = Managers.FirstOrDefault(i => (i.ManagerID == item.FirstListedManagerID)).Type,
                            ManagerID = item.FirstListedManagerID,
                            ExtensionID = item.FirstListedExtensionID,
                            RetentionID = item.RetentionID,
                            DocumentSecurityID = item.SecurityID
                        }));
                    }
                }

                Mgrs = null;
                gt = null;

                // Both are set from the same list, so a later search starts from the full set.
                UnfilteredDisplayTemplates = DisplayTemplates;
                this.lstTemplates.ItemsSource = DisplayTemplates;
            }
            catch (Exception ex)
            {
            }
        }

        #endregion

        //Private Interface
        #region Private Interface

        void lstTemplates_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                if (e == null)
                    return;

                // An item that is not a DocumentTemplateViewModel becomes null, and subscribers
                // receive null.
                var selectedItem = e.Item as DocumentTemplateViewModel;
                // If there are no subscribers, a tap does nothing.
                TemplateSelected?.Invoke(selectedItem);
            }
            catch (Exception ex)
            {
            }
        }

        #endregion
    }
}
