/*
 * Re-authenticates the current user when their session token has become invalid, then reports
 * success to the ILoginManager passed in. The username is fixed to App.CabinetUserName, and the
 * password is prefilled only when the remember-password setting is on. Pressing login calls
 * clsSession.LoginAsync and covers the page with a tap-out overlay; tapping that overlay cancels
 * the attempt through the shared CancelSource. Each outcome either stores the new token in
 * App.Token or sets App.Token as a failure marker and shows an alert.
 */
using System;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Cabinet.Portable;
using System.Threading;

namespace IxbeLio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HandleInvalidTokenPage : ContentPage
    {
        /// <summary>
        /// Receives ReLoginOk only after LoginAsync returns a real token.
        /// </summary>
        private ILoginManager ilm;
        /// <summary>
        /// Holds the source for the attempt in progress, so the tap-out handler can cancel the
        /// token that LoginAsync received.
        /// </summary>
        private CancellationTokenSource CancelSource;

        public HandleInvalidTokenPage(ILoginManager ilm)
        {
            InitializeComponent();
            Style = (Style)Xamarin.Forms.Application.Current.Resources["DefaultPageStyle"];
            this.ilm = ilm;
            this.ViewTapOut.TapOutRequested += ViewTapOut_TapOutRequested;
            this.txtUsername.Text = App.CabinetUserName;
            // Locked so the re-login renews the token for the same account and cannot switch
            // users.
            this.txtUsername.IsEnabled = false;
            this.lblDatabaseName.Text = string.Format("Database: {0}", App.ConnectTo);
            this.txtPassword.Text = IxbeLio.Helpers.Settings.RememberPassword ? IxbeLio.Helpers.Settings.Password : string.Empty;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.txtPassword.Focus();
        }

        private void SetPasswordIfSaved()
        {
            try
            {
                // If reading the stored settings throws, the catch below leaves the field empty
                // instead.
                this.txtPassword.Text = IxbeLio.Helpers.Settings.RememberPassword ? IxbeLio.Helpers.Settings.Password : string.Empty;
            }
            catch(Exception)
            {
                this.txtPassword.Text = "";
            }
        }

        private async void btnLogin_Clicked(object sender, EventArgs e)
        {
            try
            {
                this.slMain.Opacity = 0.3;
                this.ViewTapOut.TapOutMessage = "Loading.";
                // Disabling the button stops a second tap from starting an overlapping login while
                // this one is awaited.
                this.btnLogin.IsEnabled = false;
                this.ViewTapOut.IsVisible = true;

                clsSession session = new clsSession();
                // A new source is made for each attempt, so a cancel from an earlier attempt
                // cannot affect this one.
                CancelSource = new CancellationTokenSource();
                Cabinet.Portable.Models.SessionModel sm = await session.LoginAsync(App.ServerURL,
                                                                                   CancelSource.Token,
                                                                                   App.CabinetUserName,
                                                                                   this.txtPassword.Text,
                                                                                   App.ConnectTo,
                                                                                   "");
                // "LoginFailed" is the failure sentinel, and the reason for the failure is carried
                // in Info.
                if (sm.Token != "LoginFailed")
                {
                    App.Token = sm.Token;
                    ilm.ReLoginOk();
                }
                else
                {
                    if (sm.Info.ToLower() == "licenseinuseexception")
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("License in use.");
                        // Unlike the other failures, App.Token here is set to this marker string
                        // rather than cleared.
                        App.Token = "licenseinuseexception";
                        await this.DisplayAlert(App.NameOfApp, sb.ToString(), "Ok");
                    }
                    else if ((sm.Info.ToLower() == "invalidusernameexception") || (sm.Info.ToLower() == "invalidpasswordexception"))
                    {
                        App.Token = "";
                        await this.DisplayAlert(App.NameOfApp, "Login failed! Check username and\\or password and try again.", "Ok");
                    }
                    else if (sm.Info.Contains("PasswordChangeRequiredException"))
                    {
                        App.Token = "";
                        await this.DisplayAlert(App.NameOfApp, string.Format("Login Failed: {0}", sm.Info), "Ok");
                    }
                    else
                    {
                        App.Token = "";
                        await this.DisplayAlert(App.NameOfApp, string.Format("Login Failed: {0}", sm.Info), "Ok");
                    }
                }
            }
            catch (OperationCanceledException)
            { }
            catch(Exception)
            {
                await this.DisplayAlert(App.NameOfApp, "Login Failed.", "Ok");
            }
            finally
            {
                this.slMain.Opacity = 1.0;
                this.btnLogin.IsEnabled = true;
                this.ViewTapOut.IsVisible = false;
            }
        }

        private void ViewTapOut_TapOutRequested()
        {
            // Cancels the token given to the pending LoginAsync call; any
            // OperationCanceledException that results is swallowed in btnLogin_Clicked.
            CancelSource.Cancel();
        }
    }
}
