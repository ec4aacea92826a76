/*
 * Shows one cabinet's details as label and value rows in a Xamarin.Forms view.
 * LoadCabinetInformation fetches the cabinet through a lazily created clsCabinet and passes in the
 * token of a cancellation source. When AddEventHandlers has been called, a tap-out on ViewTapOut
 * cancels that source; RemoveEventHandlers or Dispose unhooks the handler again. Dispose also
 * clears the list's bindings and drops the view's child references.
 */
using IxbeLio.SharedUI;
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Cabinet.Portable;
using Cabinet.Portable.Models;
using System.Threading.Tasks;
using System.Threading;

namespace IxbeLio.UI.CabinetUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CabinetInformationView : ContentView
    {
        /// <summary>
        /// Created for each load and disposed once the fetch returns, so it is normally null
        /// between loads.
        /// </summary>
        CancellationTokenSource CancelSource;
        clsCabinet CabPclRef;

        public CabinetInformationView()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == Device.Android && App.IsSplitView)
            {
                MyNavBar.ParentPage = this.Parent as Page;
                MyNavBar.IsVisible = true;
            }
        }



        public void AddEventHandlers()
        {
            ViewTapOut.TapOutRequested += ViewTapOut_TapOutRequested;
        }

        public void RemoveEventHandlers()
        {
            ViewTapOut.TapOutRequested -= ViewTapOut_TapOutRequested;
        }

        void ViewTapOut_TapOutRequested()
        {
            // The null check covers the case where no fetch is pending; any exception the
            // cancelled fetch raises is swallowed by the catch in LoadCabinetInformation.
            CancelSource?.Cancel();
        }

        public void Dispose()
        {
            ViewTapOut.TapOutRequested -= ViewTapOut_TapOutRequested;
            this.lstCabinetInfo.BindingContext = null;
            this.lstCabinetInfo.ItemsSource = null;
            this.lstCabinetInfo.ItemTemplate = null;
            lstCabinetInfo = null;

            if (CancelSource != null) { CancelSource.Dispose(); }
            CancelSource = null;
            MyNavBar = null;
            lstCabinetInfo = null;
            ViewTapOut = null;
            grd2 = null;
            grd1 = null;
            this.Content = null;

        }

        public async Task LoadCabinetInformation(Int32 CabinetID)
        {
            try
            {
                // The cast holds because this method is what sets ItemsSource, always to a
                // List<CommonTwoItemModel>.
                if (lstCabinetInfo.ItemsSource!=null)
                {
                    ((List<CommonTwoItemModel>)lstCabinetInfo.ItemsSource).Clear();
                    this.lstCabinetInfo.ItemsSource = null;
                }

                // A source already cancelled by a tap-out is replaced, because its token would
                // start the new request in a cancelled state.
                if (this.CancelSource == null || this.CancelSource.IsCancellationRequested)
                {
                    this.CancelSource = new CancellationTokenSource();
                }

                if (CabPclRef == null)
                {
                    this.CabPclRef = new clsCabinet();
                }

                CabinetModel cab = await CabPclRef.GetCabinetAsync(App.ServerURL, App.Token, this.CancelSource.Token, CabinetID);

                // Disposing and nulling right after the await means a later tap-out has no source
                // left to cancel.
                CancelSource.Dispose();
                CancelSource = null;

                List<CommonTwoItemModel> MyList = new List<CommonTwoItemModel>();

                // Adds five rows in a fixed order; for example, IsReadOnly true shows as "True",
                // and both dates use their default ToString format.
                MyList.Add(new CommonTwoItemModel() { DataName = "Name:", DataValue1 = cab.Name});
                MyList.Add(new CommonTwoItemModel() { DataName = "Created:", DataValue1 = cab.CreateDateTime.ToString() });
                MyList.Add(new CommonTwoItemModel() { DataName = "Modified:", DataValue1 = cab.ModifyDateTime.ToString() });
                MyList.Add(new CommonTwoItemModel() { DataName = "Repository:", DataValue1 = cab.RepositoryName });
                MyList.Add(new CommonTwoItemModel() { DataName = "Read Only:", DataValue1 =cab.IsReadOnly.ToString() });
                this.lstCabinetInfo.ItemsSource = MyList;

            }
            catch (Exception)
            {
            }
        }
    }
}
