using System;
using System.Threading;
using Cabinet.Portable;
using IxbeLio.Common;
using Plugin.DeviceInfo;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IxbeLio.SharedUI
{
    /// <summary>
    /// The About View
    /// </summary>
	public partial class AboutView : ContentView
	{
        /// <summary>
        /// Initializes a new AboutView object
        /// </summary>
		public AboutView()
		{
			// InitializeComponent creates the named labels and boxes, so it must run before any of
			// them is assigned below.
			InitializeComponent();

			//UI
			string strVersionShortName = DependencyService.Get<IInfoService>(Xamarin.Forms.DependencyFetchTarget.GlobalInstance).AppVersionName;

            lblOSVersion.Text = "OS Version: " + CrossDeviceInfo.Current.Version;
            lblDeviceModel.Text = "Device Model: " + CrossDeviceInfo.Current.Model;
            lblIxbeLioVersion.Text = "Galtarix SellaLix Mobile Version: " + strVersionShortName;
			// This is a placeholder until GetOpenAPIVersion replaces it with the server
			// answer or "unknown".
			lblOpenAPIVersion.Text = "Galtarix SellaLix OpenAPI Version: Loading";
			lblUserName.Text = "Username: " + App.CabinetUserName;
			lblCustomerCode.Text = "Customer Code: " + App.CustomerCode;
			lblDatabaseConnectTo.Text = string.Empty;

			//Get Web Version
			GetOpenAPIVersion();
		}

        /// <summary>
        /// Disposes of the element and all sub UI elements
        /// </summary>
		public void Dispose()
		{
            // After this every named element is null, so the view cannot be shown or updated
            // again.
            BindingContext = null;
            lblOSVersion = null;
			lblDeviceModel = null;
			lblIxbeLioVersion = null;
            lblOpenAPIVersion = null;
            lblUserName = null;
            lblCustomerCode = null;
            lblDatabaseConnectTo = null;
            boxOSVersion = null;
            boxDeviceModel = null;
            boxIxbeLioVersion = null;
            boxOpenAPIVersion = null;
            boxUserName = null;
            boxCustomerCode = null;
            boxDatabaseConnectTo = null;
            boxEnd = null;
            MainStackLayout = null;
            MainScrollView = null;
            Content = null;
        }
        #region Private methods

        /// <summary>
        /// Displays a message when an exception was encountered for the OpenAPI version or no connection was found.
        /// Does nothing once Dispose has run, since the answer may come after the page closed.
        /// </summary>
        private void DisplayDefaults()
        {
            if (lblOpenAPIVersion != null)
                lblOpenAPIVersion.Text = "Galtarix SellaLix OpenAPI Version: unknown";
        }

        /// <summary>
        /// Gets the API version from the server
        /// </summary>
        private async void GetOpenAPIVersion()
        {
            // The method is async void, so nothing awaits it; any exception must be caught here or
            // it escapes to the UI thread.
            try
            {
                // Without a server address there is nothing to call, so "unknown" is shown
                // straight away.
                if (String.IsNullOrWhiteSpace(App.ServerURL))
                {
                    DisplayDefaults();
                    return;
                }


                clsServer server = new clsServer();
                

                string strTempAPIVersion = null;

                //If this person is not authenticated, call the non-authenticated version
                if (String.IsNullOrWhiteSpace(App.Token))
                {
                    // A null answer becomes an empty string so the length check below cannot
                    // throw.
                    strTempAPIVersion = (await server.GetServerVersionAsync(App.ServerURL, new CancellationToken())) ?? "";

                    // Answers longer than 125 characters are cut to their first 124; a
                    // 200-character answer shows 124 characters.
                    if (strTempAPIVersion.Length > 125)
                    {
                        lblOpenAPIVersion.Text = "Galtarix SellaLix OpenAPI Version: " + strTempAPIVersion.Substring(0, 124);
                    }
                    else
                    {
                        lblOpenAPIVersion.Text = "Galtarix SellaLix OpenAPI Version: " + strTempAPIVersion;
                    }

                    return;
                }



                // Signed-in users get the full settings string instead of the plain version call.
                var allServerInfo = await server.GetAllServerSettingsAsync(App.ServerURL, App.Token, new CancellationToken());
                if (allServerInfo == null)
                {
                    DisplayDefaults();
                    return;
                }
                //This token should never have a | in it, but if it does, replace it 
                allServerInfo = allServerInfo.Replace("||", "|");
                //The Server Version API may contain the Server Version and the Web Version; we only want the first portion
                string[] splitMessage = allServerInfo.Split(Convert.ToChar("|"));
                //The API Version is the first string in the message.
                strTempAPIVersion = splitMessage[0];
                
                if (strTempAPIVersion.Length > 125)
                {
                    lblOpenAPIVersion.Text = "Galtarix SellaLix OpenAPI Version: " + strTempAPIVersion.Substring(0, 124);
                }
                else
                {
                    lblOpenAPIVersion.Text = "Galtarix SellaLix OpenAPI Version: " + strTempAPIVersion;
                }
				
				server = null;
            }
            catch (Exception)
            {
                DisplayDefaults();
            }
        }
        #endregion
    }
}
