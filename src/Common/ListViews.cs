using Xamarin.Forms;

namespace IxbeLio.Common
{
    /// <summary>
    /// The folder list. RaiseRefreshDataEvent redraws the rows from their items after items were
    /// changed in place; RaiseEndRefreshEvent ends the pull-to-refresh state once the page has
    /// (re)loaded its rows.
    /// </summary>
    public class FolderListView : ListView
    {
        public void RaiseRefreshDataEvent()
        {
            ListViewRefresh.RedrawRows(this);
        }

        public void RaiseEndRefreshEvent()
        {
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// The document list; the same two calls as FolderListView.
    /// </summary>
    public class DocumentListView : ListView
    {
        public void RaiseRefreshDataEvent()
        {
            ListViewRefresh.RedrawRows(this);
        }

        public void RaiseEndRefreshEvent()
        {
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// The checkout list (a platform renderer's target); here a plain ListView.
    /// </summary>
    public class CheckoutListView : ListView
    {
    }

    /// <summary>
    /// The favorites list (a platform renderer's target); here a plain ListView.
    /// </summary>
    public class FavoritesListView : ListView
    {
    }

    /// <summary>
    /// The search results list (a platform renderer's target); here a plain ListView.
    /// </summary>
    public class SearchListView : ListView
    {
    }

    /// <summary>
    /// The workflow inbox list (a platform renderer's target); here a plain ListView.
    /// </summary>
    public class WorkflowListView : ListView
    {
    }

    internal static class ListViewRefresh
    {
        /// <summary>
        /// Gives the list its own ItemsSource again, so every row is built anew from the current
        /// values of its item.
        /// </summary>
        internal static void RedrawRows(ListView List)
        {
            System.Collections.IEnumerable items = List.ItemsSource;
            if (items == null)
                return;
            List.ItemsSource = null;
            List.ItemsSource = items;
        }
    }
}
