using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.Common
{
    /// <summary>
    /// The bar at the top of a page shown on the detail side of the tablet split view: a
    /// toggle-master button on the left (back arrow and text) that shows or hides the master
    /// pane, the page description in the middle, and any buttons the page adds on the right.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetailsPageNavBarView : ContentView
    {
        /// <summary>
        /// The page the bar sits on; the master pane toggled is the one of the split view that
        /// holds this page.
        /// </summary>
        public Page ParentPage;

        public DetailsPageNavBarView()
        {
            InitializeComponent();
        }

        public string Description
        {
            get
            {
                return lblDescription.Text;
            }
            set
            {
                lblDescription.Text = value;
            }
        }

        /// <summary>
        /// The text beside the back arrow, naming the master pane the button shows (e.g. "Folders").
        /// </summary>
        public string ToggleMasterButtonText
        {
            get
            {
                return btnToggleMaster.Text;
            }
            set
            {
                btnToggleMaster.Text = value;
            }
        }

        /// <summary>
        /// Shows or hides the back arrow and its text together; shown until set false.
        /// </summary>
        public bool IsToggleMasterBackVisible
        {
            get
            {
                return slToggleMaster.IsVisible;
            }
            set
            {
                slToggleMaster.IsVisible = value;
            }
        }

        /// <summary>
        /// Puts the button at the right end of the bar, after any added before it.
        /// </summary>
        public void AddRightSideButton(Button ButtonToAdd)
        {
            slRightSide.Children.Add(ButtonToAdd);
        }

        /// <summary>
        /// Switches to a white bar with a light grey one-unit separator in place of the grey bar
        /// and green line.
        /// </summary>
        public void SetBoxSeparatorBackgroundColor()
        {
            this.gridMain.BackgroundColor = Color.White;
            this.BoxSeparator.BackgroundColor = Color.FromHex("#D3D3D3");
            this.BoxSeparator.HeightRequest = 1;
        }

        /// <summary>
        /// Shows the master pane when it is hidden and hides it when shown. Nothing happens
        /// outside a split view, or while the split view keeps its master pane always shown.
        /// </summary>
        void btnToggleMaster_Clicked(object sender, EventArgs e)
        {
            Element element = ParentPage ?? (Element)this;
            while (element != null && !(element is MasterDetailPage))
            {
                element = element.Parent;
            }

            MasterDetailPage splitView = element as MasterDetailPage;
            if (splitView != null && splitView.CanChangeIsPresented)
            {
                splitView.IsPresented = !splitView.IsPresented;
            }
        }
    }
}
