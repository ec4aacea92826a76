/*
 * A page that previews a document through a TransformImageViewModel, which it builds from the
 * given DocumentViewModel and sets as the binding context. The constructor also builds download
 * and preview URLs for the document and adds settings entries. Event handlers are attached in
 * OnAppearing and detached in OnDisappearing, so they exist only while the page is shown. Tapping
 * the image shows or hides the navigation bar and labels, and a tap-out cancels loading and leaves
 * the page. Opening settings subscribes to a one-shot message that makes the view model reload its
 * breadcrumbs and pages when the settings page closes.
 */
using System;
using IxbeLio.Common;
using IxbeLio.SharedUI;
using IxbeLio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.UI.Document
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocPreviewPage
    {
        /// <summary>
        /// Set once in the constructor with VersionID fixed at -1; stays null if setup throws
        /// before that line.
        /// </summary>
        public string CabDocUrl;
        public string CabDocPreviewUrl;
        /// <summary>
        /// Created only on Android in split view and null everywhere else, which is why AddHandlers
        /// and RemoveHandlers check it for null.
        /// </summary>
        private Button btnSettings;
        private ToolbarItem mnuItmSettings;
        /// <summary>
        /// Also the page's BindingContext; Dispose disposes it and sets it to null.
        /// </summary>
        private TransformImageViewModel VM;

        public DocPreviewPage(DocumentViewModel CurrentDocument)
        {
            InitializeComponent();
            Style = (Style)Application.Current.Resources["DefaultPageStyle"];

            // Any exception during setup is caught and ignored, so every field assigned after the
            // failing step keeps its default value.
            try
            {
                VM = new TransformImageViewModel(CurrentDocument);

                VM.ViewX = X;
                VM.ViewY = Y;
                BindingContext = VM;
                VM.InitializePages();

                // set navigation bar
                if (Device.RuntimePlatform == Device.Android)
                {
                    NavigationPage.SetTitleIconImageSource(this, ImageSource.FromFile("appicon.png"));
                    if (App.IsSplitView)
                    {
                        btnSettings = new Button()
                        {
                            ImageSource = ImageSource.FromFile("settings.png"),
                            Text = "Settings"
                        };
                        // The custom navigation bar gets the settings button and a reference to
                        // this page, and is made visible only in this split-view case.
                        MyNavBar.AddRightSideButton(btnSettings);
                        MyNavBar.ParentPage = this;
                        MyNavBar.IsVisible = true;
                    }
                }

                // Only the token is passed through Uri.EscapeDataString, so characters such as '&'
                // or '+' in it cannot break the query string; the other values are inserted as
                // they are.
                CabDocUrl = string.Format("{0}/transfer/FileTransfer.aspx?Action=getdocument&Token={1}&CabinetID={2}&DocumentID={3}&VersionID={4}&FileExtension={5}",
                                App.ServerURL, Uri.EscapeDataString(App.Token), CurrentDocument.CabinetID, CurrentDocument.DocumentID, -1, CurrentDocument.ExtensionName);
                // Always asks for page 1 as png with no rotation, and reads color and size modes
                // from local settings. The last value is a fresh GUID: its 32 hex digits without
                // dashes lose the first 6, leaving 26 characters, so every URL built here is
                // different.
                CabDocPreviewUrl = string.Format("{0}/transfer/FileTransfer.aspx?Action=getpreview&Token={1}&CabinetID={2}&DocumentID={3}&PageNumber={4}&ColorMode={5}&SizeMode={6}&RotationDegress=0&ImageFormat=png&IniqueCache={7}",
                                App.ServerURL, Uri.EscapeDataString(App.Token), CurrentDocument.CabinetID, CurrentDocument.DocumentID, 1, LocalSettingsHelper.GetDocumentPreviewColorMode(), LocalSettingsHelper.GetDocumentPreviewSizeMode(), Guid.NewGuid().ToString().Replace("-", "").Substring(6));

                // This toolbar item is added on every platform, so in Android split view both it
                // and btnSettings lead to SettingsClicked.
                mnuItmSettings = new ToolbarItem();
                mnuItmSettings.Text = "Settings";
                mnuItmSettings.IconImageSource = ImageSource.FromFile("settings.png");
                mnuItmSettings.Priority = 1;
                mnuItmSettings.Order = ToolbarItemOrder.Primary;
                ToolbarItems.Add(mnuItmSettings);

            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Uses the navigation bar's current visibility as the toggle state, and the two labels
        /// always follow it: hidden together or shown together.
        /// </summary>
        private void TransformImageViewModel_WasTapped()
        {
            if (NavigationPage.GetHasNavigationBar(this))
            {
                lblDescription.IsVisible = false;
                lblDocumentTitle.IsVisible = false;
                NavigationPage.SetHasNavigationBar(this, false);
            }
            else
            {
                lblDescription.IsVisible = true;
                lblDocumentTitle.IsVisible = true;
                NavigationPage.SetHasNavigationBar(this, true);
            }
        }

        private void MnuItmSettings_Clicked(object sender, EventArgs e)
        {
            SettingsClicked();
        }

        private void btnSettings_Clicked(object sender, EventArgs e)
        {
            SettingsClicked();
        }


        /// <summary>
        /// Runs on every OnAppearing and is matched by RemoveHandlers on every OnDisappearing, so
        /// each handler is attached once per visible period. ViewTapOut's own handlers are paired
        /// the same way.
        /// </summary>
        private void AddHandlers()
        {
            ViewTapOut.AddHandlers();
            btnPrevious.Clicked += btnPrevious_Clicked;
            btnNext.Clicked += btnNext_Clicked;
            ViewTapOut.TapOutRequested += ViewTapOut_TapOutRequested;
            VM.WasTapped += TransformImageViewModel_WasTapped;
            mnuItmSettings.Clicked += MnuItmSettings_Clicked;

            if (btnSettings != null)
            {
                btnSettings.Clicked += btnSettings_Clicked;
            }

        }

        /// <summary>
        /// The null checks let this run after Dispose has cleared the fields. Removing a handler
        /// that is not attached does nothing in C#, so calling this more than once is harmless.
        /// </summary>
        private void RemoveHandlers()
        {
            if (ViewTapOut != null)
            {
                ViewTapOut.RemoveHandlers();
                ViewTapOut.TapOutRequested -= ViewTapOut_TapOutRequested;
            }

            if (btnPrevious != null)
            {
                btnPrevious.Clicked -= btnPrevious_Clicked;
            }

            if (btnNext != null)
            {
                btnNext.Clicked -= btnNext_Clicked;
            }

            if (VM != null)
            {
                VM.WasTapped -= TransformImageViewModel_WasTapped;
            }
            if (mnuItmSettings != null)
            {
                mnuItmSettings.Clicked -= MnuItmSettings_Clicked;
            }
            if (btnSettings != null)
            {
                btnSettings.Clicked -= btnSettings_Clicked;
            }
        }

        protected override void OnAppearing()
        {
            AddHandlers();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            RemoveHandlers();
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // In split view in portrait, returning true consumes the back press and the page stays
            // open.
            if (App.IsSplitView && ReusableItems.IsPortrait())
            {
                return true;
            }
            return base.OnBackButtonPressed();
        }

        public void Dispose()
        {
            // Removes handlers, disposes the view model and drops references to the controls and
            // content. An exception stops the remaining steps and is ignored.
            try
            {
                ViewTapOut.RemoveHandlers();
                RemoveHandlers();
                VM.Dispose();
                VM = null;
                ImageReference.Source = null;
                ImageReference = null;
                lblDocumentTitle = null;
                ViewTapOut = null;
                btnNext = null;
                btnPrevious = null;
                lblDescription = null;
                grdMainTop = null;
                MainGridHolder = null;
                grdMainTop = null;
                grdSec = null;
                MyNavBar = null;
                Content = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The subscription is made before the modal is pushed, so the close message from the
        /// settings page cannot arrive before anyone is listening.
        /// </summary>
        private async void SettingsClicked()
        {
            try
            {
                HandleMessageRegistrationForSettingsPage(true, "DocumentPreviewSettingsPageClosed", this);
                await Navigation.PushModalAsync(new DocumentPreviewSettingsPage());
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        public void HandleMessageRegistrationForSettingsPage(bool IsSubscribe, string MessageToCatch, Page thePage)
        {
            if (IsSubscribe)
            {
                // The callback calls this method again with false, so a single close message both
                // refreshes the view model and removes the subscription.
                MessagingCenter.Subscribe<DocumentPreviewSettingsPage>(thePage, MessageToCatch, (sender) =>
                {
                    HandleMessageRegistrationForSettingsPage(false, MessageToCatch, thePage);
                });
            }
            else
            {
                // Rebuilds breadcrumbs and pages so they pick up values changed on the settings
                // page, then unsubscribes using the same page and message key.
                VM.SetBreadCrumbs();
                VM.InitializePages();
                MessagingCenter.Unsubscribe<DocumentPreviewSettingsPage>(thePage, MessageToCatch);
            }
        }

        private async void ViewTapOut_TapOutRequested()
        {
            try
            {
                // Cancels and navigates back only when the view model has a cancellation source.
                // When it has none, the tap-out does nothing.
                if (VM.CancelSource != null)
                {
                    VM.CancelSource.Cancel();
                    await Navigation.PopAsync();
                }
            }
            catch (Exception)
            {
            }
        }

        private void btnPrevious_Clicked(object sender, EventArgs e)
        {
            try
            {

                // Errors raised while paging are shown to the user in an alert. The alert is not
                // awaited, so the handler returns at once.
                VM.LoadPreviousPage();
            }
            catch (Exception ex)
            {
                DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        private void btnNext_Clicked(object sender, EventArgs e)
        {
            try
            {
                VM.LoadNextPage();
            }
            catch (Exception ex)
            {
                DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        //ReSharper disable UnusedMember.Local
        //ReSharper disable UnusedParameter.Local
        private void LoadPageCount()
        {
        }
        private void ProgressGetPreviewPage(long Position, long total)
        {
        }
        private void OpenDocument(int PageNumber)
        {
        }
        private async void btnBack_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        private void webvMain_Navigated(object sender, WebNavigatedEventArgs e)
        {
        }
        private void webvMain_Navigating(object sender, WebNavigatingEventArgs e)
        {
        }
        private void PreviewImg()
        {
        }
        //ReSharper restore UnusedMember.Local
        //ReSharper restore UnusedParameter.Local
    }
}
