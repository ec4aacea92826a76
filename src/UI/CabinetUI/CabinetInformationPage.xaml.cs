/*
 * Fetches one cabinet's details from the server and shows them as a list of label/value rows. When
 * the page appears, a zero cabinet ID binds an empty CabinetModel and skips loading. Any other ID
 * runs LoadCabinetInformation, which starts a delayed loading overlay, fetches the cabinet with a
 * cancellation token and fills the list. A tap-out on the overlay cancels that token. The handler
 * is attached in OnAppearing and detached in OnDisappearing or Dispose, and a shared flag lets the
 * overlay appear only when the fetch outlasts half a second.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Cabinet.Portable;
using Cabinet.Portable.Models;
using System.Threading;
namespace IxbeLio.UI.CabinetUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CabinetInformationPage : ContentPage
    {
        /// <summary>
        /// Zero means no cabinet, so OnAppearing binds an empty model instead of fetching.
        /// </summary>
        public int CabinetID;
        /// <summary>
        /// Created in LoadCabinetInformation and replaced once cancelled, so each new load gets a
        /// live token; the overlay tap-out cancels it.
        /// </summary>
        System.Threading.CancellationTokenSource CancelSource;
        /// <summary>
        /// Set true when the delay timer starts and false when the fetch returns or the load ends;
        /// the timer shows the overlay only if it is still true after 500 ms.
        /// </summary>
        bool NeedToShowLoadingView;

        public CabinetInformationPage()
        {
            InitializeComponent();
            this.Style = (Style)Application.Current.Resources["DefaultPageStyle"];
            this.CabinetID = 0;
            AddCustomToolBar();
        }

        ~CabinetInformationPage()
        {
        }

        public CabinetInformationPage(int CabinetID)
        {
            InitializeComponent();
            this.Style = (Style)Application.Current.Resources["DefaultPageStyle"];
            this.CabinetID = CabinetID;
            AddCustomToolBar();
        }

        private void ViewTapOut_TapOutRequested()
        {
            // Signals the token handed to GetCabinetAsync for the pending load.
            CancelSource.Cancel();
        }

        // Show custom tool bar at the details page for Android only
        void AddCustomToolBar()
        {
            // The custom toolbar shows only on Android in split view; elsewhere MyNavBar keeps its
            // XAML visibility.
            if (Device.RuntimePlatform == "Android" && App.IsSplitView)//Assuming Android.
            {
                MyNavBar.ParentPage = this;
                MyNavBar.IsVisible = true;
            }
        }

        protected override void OnAppearing()
        {
            if (ViewTapOut != null) {
                // Added here and removed in OnDisappearing so repeated appearances do not stack
                // handlers.
                ViewTapOut.TapOutRequested += ViewTapOut_TapOutRequested;
            }
            base.OnAppearing();
            if (this.CabinetID == 0)
            {
                this.BindingContext = new CabinetModel();
                return;
            }
            // Runs on every appearance, so returning to the page fetches the data again.
            LoadCabinetInformation();
        }

        protected override void OnDisappearing()
        {
            if (ViewTapOut != null)
            {
                ViewTapOut.TapOutRequested -= ViewTapOut_TapOutRequested;
            }
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            if (App.IsSplitView && IxbeLio.Common.ReusableItems.IsPortrait())
            {
                // Returning true consumes the back press, so in split-view portrait the page stays
                // put.
                return true;
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Detaches the tap-out handler and releases the list bindings, the token source and the
        /// named views; afterwards the page has no content.
        /// </summary>
        public void Dispose()
        {
            ViewTapOut.TapOutRequested -= ViewTapOut_TapOutRequested;
            lstCabinetInfo.BindingContext = null;
            lstCabinetInfo.ItemsSource = null;
            lstCabinetInfo.ItemTemplate = null;
            lstCabinetInfo = null;
            if (CancelSource != null)
            {
                CancelSource.Dispose();
            }
            CancelSource = null;
            MyNavBar = null;
            lstCabinetInfo = null;
            ViewTapOut = null;
            grd2 = null;
            grd1 = null;
            Content = null;
        }

        private async void ShowLoadingViewerIfLongRunning()
        {
            try
            {
                NeedToShowLoadingView = true;
                // Example: a fetch that returns at 300 ms clears the flag first, so no overlay
                // shows; a fetch that returns at 800 ms shows the overlay at 500 ms until finally
                // hides it.
                await Task.Delay(500);
                // Content and ViewTapOut are checked because Dispose may have cleared them during
                // the delay.
                if (NeedToShowLoadingView && this.Content != null && ViewTapOut != null)
                {
                    ViewTapOut.TapOutMessage = "Loading.";
                    ViewTapOut.IsVisible = true;
                }
            }
            catch (Exception)
            {
                //Lost the page underneath and not live anymore!!   
            }
        }

        public async void LoadCabinetInformation()
        {
            try
            {
                // Not awaited, so the timer runs alongside the fetch.
                ShowLoadingViewerIfLongRunning();
                global::Cabinet.Portable.clsCabinet Cabinet = new global::Cabinet.Portable.clsCabinet();
                // A cancelled source cannot be reset, so a new one is made rather than reusing it.
                if (CancelSource == null || CancelSource.IsCancellationRequested)
                {
                    CancelSource = new System.Threading.CancellationTokenSource();
                }
                global::Cabinet.Portable.Models.CabinetModel CabinetModel = await Cabinet.GetCabinetAsync(App.ServerURL, App.Token, CancelSource.Token, CabinetID);
                NeedToShowLoadingView = false;
                List<global::Cabinet.Portable.Models.CommonTwoItemModel> lstCommonTwoItemModel = new List<global::Cabinet.Portable.Models.CommonTwoItemModel>();
                // Five rows in fixed order; the dates and the read-only flag use default ToString
                // formatting.
                lstCommonTwoItemModel.Add(new global::Cabinet.Portable.Models.CommonTwoItemModel() { DataName = "Name:", DataValue1 = (CabinetModel.Name) });
                lstCommonTwoItemModel.Add(new global::Cabinet.Portable.Models.CommonTwoItemModel() { DataName = "Created:", DataValue1 = (CabinetModel.CreateDateTime.ToString()) });
                lstCommonTwoItemModel.Add(new global::Cabinet.Portable.Models.CommonTwoItemModel() { DataName = "Modified:", DataValue1 = (CabinetModel.ModifyDateTime.ToString()) });
                lstCommonTwoItemModel.Add(new global::Cabinet.Portable.Models.CommonTwoItemModel() { DataName = "Repository:", DataValue1 = (CabinetModel.RepositoryName) });
                lstCommonTwoItemModel.Add(new global::Cabinet.Portable.Models.CommonTwoItemModel() { DataName = "Read Only:", DataValue1 = (CabinetModel.IsReadOnly.ToString()) });

                // Assigning a new list replaces the rows from any earlier load.
                lstCabinetInfo.ItemsSource = lstCommonTwoItemModel;
            }
            catch (Exception)
            {
                //May have lost structure underneath and library call may be complete but no longer able to access the page.
            }
            finally
            {
                // This runs after success, failure or cancellation, so the overlay never stays up
                // after the load ends, nor shows later.
                NeedToShowLoadingView = false;
                if (this.Content != null && ViewTapOut != null)
                {
                    ViewTapOut.IsVisible = false;
                }
            }
        }
    }
}
