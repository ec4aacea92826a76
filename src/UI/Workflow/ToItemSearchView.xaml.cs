/*
 * A modal view that lists either workflow rules or send-to user groups, narrows the list as search
 * text changes, and closes once an item is picked. The constructor flag decides which list the
 * search handler filters. The matching source property must be set before typing, because its
 * setter also swaps the item template. On selection, subscribers are notified while the list still
 * holds the chosen item, so they can read it through GetSelectedItem; then search handlers are
 * removed and the modal is popped.
 */
using IxbeLio.Common;
using IxbeLio.SharedUI;
using IxbeLio.ViewModels;
using Cabinet.Portable.Models.Workflow;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace IxbeLio.UI.Workflow
{
    public partial class ToItemSearchView : ContentView
    {
        #region QUALIFIERS
        public delegate void ToItemSelectedHandler();
        public event ToItemSelectedHandler ToItemSelected;
        /// <summary>
        /// Set once in the constructor; true filters RuleSourceList by Name, false filters
        /// SendToSourceList by UserGroupName.
        /// </summary>
        bool IsRule;
        #endregion

        #region PROPERTIES
        List<WorkflowSendToViewModel> _SendToSourceList;
        public List<WorkflowSendToViewModel> SendToSourceList
        {
            get
            {
                return _SendToSourceList;
            }
            set
            {
                // The template is switched before the items are assigned, so the rows render with
                // the group layout.
                lstToItemList.ItemTemplate =  ((DataTemplate)Resources["UserGroupTemplate"]);
                _SendToSourceList = value;
                lstToItemList.ItemsSource = _SendToSourceList;
            }
        }
        List<WorkflowRuleModel> _RuleSourceList;
        public List<WorkflowRuleModel> RuleSourceList
        {
            get
            {
                return _RuleSourceList;
            }
            set
            {
                lstToItemList.ItemTemplate =  ((DataTemplate)Resources["RuleTemplate"]);
                _RuleSourceList = value;
                lstToItemList.ItemsSource = RuleSourceList;
            }
        }
        #endregion

        #region CONSTRUCTOR
        public ToItemSearchView(bool IsRule)
        {
            InitializeComponent();
            AddHandlers();
            this.IsRule = IsRule;
            txtSearch.SearchTextChanged += TxtSearch_SearchTextChanged;
        }
        #endregion
        private void TxtSearch_SearchTextChanged(TextChangedEventArgs e)
        {
            // Empty or whitespace text restores the full list. The send-to list still hides
            // entries named file to safe or originator, compared in lowercase after trimming.
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                if (IsRule)
                    lstToItemList.ItemsSource = RuleSourceList;
                else
                    lstToItemList.ItemsSource = SendToSourceList.Where(item => item.UserGroupName.ToLower().Trim() != "file to safe" && item.UserGroupName.ToLower().Trim() != "originator");
            }
            else
            {
                // Matching is a lowercase substring test, so typing "AD" matches "Admin".
                if (IsRule)
                    lstToItemList.ItemsSource = RuleSourceList.Where(item => item.Name.ToLower().Contains(e.NewTextValue.ToLower()));
                else
                    lstToItemList.ItemsSource = SendToSourceList.Where(item => item.UserGroupName.ToLower().Contains(e.NewTextValue.ToLower()) && item.UserGroupName.ToLower().Trim() != "file to safe" && item.UserGroupName.ToLower().Trim() != "originator");
            }
            lstToItemList.EndRefresh();
        }

        #region EVENT MANAGEMENT
        async void lstToItemList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (ToItemSelected != null)
            {
                ToItemSelected();
            }
            // Handlers are detached before popping, so the closed view stops reacting to search
            // events.
            RemoveHandlers();
            await this.Navigation.PopModalAsync();
        }
        #endregion

        #region HELPER METHODS
        /// <summary>
        /// The caller casts the result to WorkflowRuleModel or WorkflowSendToViewModel, depending
        /// on the flag passed to the constructor.
        /// </summary>
        public object GetSelectedItem()
        {
            return lstToItemList.SelectedItem;
        }
        #endregion

        #region Toolbar Button Events
        private void txtSearch_CancelPressed()
        {

        }
        private void txtSearch_SearchPressed()
        {

        }
        #endregion

        #region Manage Event Handlers

        public void AddHandlers()
        {
            txtSearch.AddHandlers();
        }

        public void RemoveHandlers()
        {
            txtSearch.RemoveHandlers();
        }
        #endregion

        #region Button Events
        /// <summary>
        /// Closes without raising ToItemSelected.
        /// </summary>
        private async void btnCancel_Clicked(object sender, EventArgs e)
        {
            await this.Navigation.PopModalAsync();
        }
        #endregion
    }
}
