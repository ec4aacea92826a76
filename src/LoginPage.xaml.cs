using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Cabinet.Portable;
using Galtarix.SellaLixMobile.Common;
using IxbeLio.Helpers;
using IxbeLio.SharedUI;

namespace IxbeLio
{
    /// <summary>
    /// The start page: the connection settings (server address and database), the user's
    /// credentials, and the way to the mobile setup page and the help. A successful sign-in sets
    /// the session on App and sends "loginok", which shows the landing page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private CancellationTokenSource CancelSource;

        public LoginPage()
        {
            InitializeComponent();
            Style = (Style)Xamarin.Forms.Application.Current.Resources["DefaultPageStyle"];
            this.ViewTapOut.TapOutRequested += ViewTapOut_TapOutRequested;
            this.txtServerURL.Text = Settings.ServerURL;
            this.txtDatabase.Text = Settings.ConnectTo;
            this.txtUsername.Text = Settings.UserName;
            this.swRememberPassword.IsToggled = Settings.RememberPassword;
            this.txtPassword.Text = Settings.RememberPassword ? Settings.Password : string.Empty;
            LoadFingerPrintUnlock();
        }

        /// <summary>
        /// The fingerprint button shows only when unlock was turned on in the options and the
        /// device has a sensor.
        /// </summary>
        private async void LoadFingerPrintUnlock()
        {
            try
            {
                this.btnFingerPrint.IsVisible = Settings.IsFingerPrintUnlockEnabled
                    && await Plugin.Fingerprint.CrossFingerprint.Current.IsAvailableAsync();
            }
            catch (Exception)
            {
                this.btnFingerPrint.IsVisible = false;
            }
        }

        private async void btnLogin_Clicked(object sender, EventArgs e)
        {
            await Login(this.txtUsername.Text, this.txtPassword.Text, true);
        }

        /// <summary>
        /// Signs in with the credentials the options page stored for fingerprint unlock once the
        /// device accepts the finger.
        /// </summary>
        private async void btnFingerPrint_Clicked(object sender, EventArgs e)
        {
            try
            {
                var result = await Plugin.Fingerprint.CrossFingerprint.Current.AuthenticateAsync(string.Format("Login to {0}", App.NameOfApp));
                if (result.Authenticated)
                {
                    await Login(Settings.FingerPrintUnlockUsername, Settings.FingerPrintUnlockPassword, false);
                }
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// SaveCredentials is false for a fingerprint sign-in, which leaves the saved user name and
        /// password as they are.
        /// </summary>
        private async Task Login(string UserName, string Password, bool SaveCredentials)
        {
            try
            {
                this.slMain.Opacity = 0.3;
                this.ViewTapOut.TapOutMessage = "Loading.";
                // Disabling the buttons stops a second tap from starting an overlapping login
                // while one is pending.
                this.btnLogin.IsEnabled = false;
                this.btnFingerPrint.IsEnabled = false;
                this.ViewTapOut.IsVisible = true;

                string ServerURL = (this.txtServerURL.Text ?? "").Trim();
                string ConnectTo = (this.txtDatabase.Text ?? "").Trim();

                clsSession session = new clsSession();
                CancelSource = new CancellationTokenSource();
                Cabinet.Portable.Models.SessionModel sm = await session.LoginAsync(ServerURL,
                                                                                   CancelSource.Token,
                                                                                   UserName,
                                                                                   Password,
                                                                                   ConnectTo,
                                                                                   "");
                Settings.ServerURL = ServerURL;
                Settings.ConnectTo = ConnectTo;
                // "LoginFailed" is the sentinel token for a rejected login. Any other token is
                // taken as a valid session.
                if (sm.Token != "LoginFailed")
                {
                    App.Token = sm.Token;
                    App.ServerURL = ServerURL;
                    App.ConnectTo = ConnectTo;
                    App.CabinetUserName = string.IsNullOrEmpty(sm.UserName) ? UserName : sm.UserName;
                    App.CabinetUserID = sm.UserID;
                    App.CustomerCode = sm.CustomerCode;

                    if (SaveCredentials)
                    {
                        Settings.UserName = UserName;
                        Settings.RememberPassword = this.swRememberPassword.IsToggled;
                        // Kept either way: fingerprint unlock copies it; the pages prefill it only when remembered.
                        Settings.Password = Password;
                    }
                    Settings.LastLoginAttemptFailed = false;

                    MessagingCenter.Send<string>("loginok", "ShowPage");
                }
                else
                {
                    App.Token = "";
                    Settings.LastLoginAttemptFailed = true;
                    // A null Info lands in the general catch as "Login Failed.".
                    if (sm.Info.ToLower() == "licenseinuseexception")
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("License in use.");
                        await this.DisplayAlert(App.NameOfApp, sb.ToString(), "Ok");
                    }
                    else if ((sm.Info.ToLower() == "invalidusernameexception") || (sm.Info.ToLower() == "invalidpasswordexception"))
                    {
                        await this.DisplayAlert(App.NameOfApp, "Login failed! Check username and\\or password and try again.", "Ok");
                    }
                    else
                    {
                        await this.DisplayAlert(App.NameOfApp, string.Format("Login Failed: {0}", sm.Info), "Ok");
                    }
                }
            }
            catch (OperationCanceledException)
            { }
            catch (HttpRequestException)
            {
                await this.DisplayAlert(App.NameOfApp, Globals.NetworkErrorMessage, "Ok");
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(App.NameOfApp, string.Format("Login Failed: {0}", ex.Message), "Ok");
            }
            finally
            {
                this.slMain.Opacity = 1.0;
                this.btnLogin.IsEnabled = true;
                this.btnFingerPrint.IsEnabled = true;
                this.ViewTapOut.IsVisible = false;
            }
        }

        private async void btnRegistration_Clicked(object sender, EventArgs e)
        {
            try
            {
                RegistrationPage RegPage = new RegistrationPage();
                RegPage.IsEnterConnectionSettingsButtonVisible = true;
                RegPage.EnterConnectionSettingsRequested += RegPage_EnterConnectionSettingsRequested;
                await this.Navigation.PushModalAsync(RegPage);
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// The registration page has closed itself; the person continues at the connection
        /// fields.
        /// </summary>
        private void RegPage_EnterConnectionSettingsRequested()
        {
            this.txtServerURL.Focus();
        }

        private void ViewTapOut_TapOutRequested()
        {
            // CancelSource is only assigned in Login, so this relies on the overlay being visible
            // only during a login.
            CancelSource?.Cancel();
        }
    }
}
