/*
 * Loads and shows the index fields of one folder in a list. A caller must set CabinetMdl and
 * Folder before calling LoadFolderIndexInformation. That method takes folder details from a static
 * cache on FolderInformationPage, which it shares with that page, and fetches from the server only
 * on a cache miss. It then copies each index into a view model, reformats date and number values
 * for display, and binds the result to lstFolderIndexes. Any failure is swallowed, so the list
 * keeps its previous contents.
 */
using System;
using System.Collections.Generic;
using Cabinet.Portable.Models.FolderIndexingSupportModel;
using Xamarin.Forms;

namespace IxbeLio.UI.Folder
{
	public partial class FolderIndexInfoPage : ContentPage
    {
        /// <summary>
        /// Supplies the CabinetID for the server request.
        /// </summary>
        public global::Cabinet.Portable.Models.CabinetModel CabinetMdl;
        /// <summary>
        /// Supplies the FolderID and is compared with FolderInformationPage.CachedFolder to decide
        /// whether the cached details belong to this folder.
        /// </summary>
        public ViewModels.FolderViewModel Folder;

        public FolderIndexInfoPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent because MyNavBar is created by the XAML.
            AddCustomToolBar();
        }


        ~FolderIndexInfoPage()
        {

            
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void AddCustomToolBar()
        {
            // The custom nav bar is shown only on Android in split view; elsewhere it keeps
            // whatever visibility the XAML gives it.
            if (Device.RuntimePlatform == Device.Android && App.IsSplitView)
            {
                MyNavBar.ParentPage = this;
                MyNavBar.IsVisible = true;
            }
        }


        /// <summary>
        /// Being async void, callers cannot await completion; the list is bound later, once the
        /// fetch finishes.
        /// </summary>
        public async void LoadFolderIndexInformation()
        {

            try
            {
                // The details are fetched only when the shared static cache is null or holds
                // another folder; otherwise the cached object is reused without a server call.
                if (FolderInformationPage.CachedFolderInfo == null || FolderInformationPage.CachedFolder != Folder)
                {
                    FolderInformationPage.CachedFolderInfo = await new global::Cabinet.Portable.clsFolder().GetFolderInfoAsync(App.ServerURL, App.Token, new System.Threading.CancellationToken(), CabinetMdl.CabinetID, Folder.FolderID);
                    // The folder is recorded only after a successful fetch, so a failed request
                    // leaves the earlier cache pair unchanged.
                    FolderInformationPage.CachedFolder = Folder;
                }

                List<ViewModels.FolderIndexesViewModel> FolderIndexList = new List<ViewModels.FolderIndexesViewModel>();

                // Builds one view model per index, in server order; an empty index list binds an
                // empty list.
                for (int i = 0; i < FolderInformationPage.CachedFolderInfo.FolderIndexes.Count; i++)
                {
                    ViewModels.FolderIndexesViewModel Index = new ViewModels.FolderIndexesViewModel();
                    Index.IndexID = FolderInformationPage.CachedFolderInfo.FolderIndexes[i].IndexID;
                    Index.IndexName = FolderInformationPage.CachedFolderInfo.FolderIndexes[i].IndexName;
                    Index.IndexValue = FolderInformationPage.CachedFolderInfo.FolderIndexes[i].IndexValue;
                    Index.Type = FolderInformationPage.CachedFolderInfo.FolderIndexes[i].Type;

                    // Type is an int matched against FieldType values; other types keep their raw
                    // text.
                    switch (Index.Type)
                    {
                        case (int)FieldType.Date:
                            try
                            {
                                // Parses with the current culture and shows the short date
                                // pattern; an unparsable date is shown as empty.
                                DateTime MyDate = DateTime.Parse(Index.IndexValue);
                                Index.IndexValue = MyDate.ToString("d");
                            }
                            catch(Exception ex)
                            {
                                Index.IndexValue = "";
                            }

                            break;

                        case (int)FieldType.Amount:
                            try
                            {
                                // Only a decimal point is allowed, with invariant '.', so "1234.5"
                                // parses but "-5" or "1,234.5" throws and the raw text stays; in
                                // en-US, 1234.5 shows as "$1,234.50".
                                double MyDouble = double.Parse(Index.IndexValue, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture);
                                Index.IndexValue = string.Format("{0:C}", MyDouble);
                            }
                            catch(Exception ex)
                            {

                            }
                            break;

                        case (int)FieldType.Double:
                            try
                            {
                                // Uses the same parse rules as Amount; on any exception the raw
                                // text stays.
                                double MyDouble = double.Parse(Index.IndexValue, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture);
                                Index.IndexValue = string.Format("{0:D}", MyDouble);
                            }
                            catch(Exception ex)
                            {
                            }
                            break;


                        case (int)FieldType.Numeric:
                            try
                            {
                                // Same handling as Double.
                                double MyDouble = double.Parse(Index.IndexValue, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture);
                                Index.IndexValue = string.Format("{0:D}", MyDouble);
                            }
                            catch (Exception ex)
                            {
                            }
                            break;
                    }
                    FolderIndexList.Add(Index);
                }

                // Replaces the whole ItemsSource on each call rather than merging with earlier
                // items.
                lstFolderIndexes.ItemsSource = FolderIndexList;

            }
            catch(Exception ex)
            {

            }        

        }

        private void btnOpenFolder_Clicked(object sender, EventArgs e)
        {
            try
            {

                
            }
            catch(Exception ex)
            {

            }
        }

        private void btnEditFolder_Clicked(object sender, EventArgs e)
        {

        }
    }
}
