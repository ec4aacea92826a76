using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using IxbeLio.UI;
using IxbeLio.Services;
using IxbeLio.Common;

namespace IxbeLio
{
    public partial class App : Application, IPartCreationPolicy
    {
        public static ITormeVikClient m_YogaClient = null;

        public static bool CanCreateNewPreLoginPart
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Post-login parts need a client. This is true only once YogaClient has been set to a
        /// non-null value.
        /// </summary>
        public static bool CanCreateNewPostLoginPart
        {
            get
            {
                return m_YogaClient != null;
            }
        }

        public static ITormeVikClient YogaClient
        {
            get
            {
                return m_YogaClient;
            }

            set
            {
                m_YogaClient = value;
            }
        }

        public static string NameOfApp
        {
            get
            {

                // Only the two-letter language prefix is compared, so "fr-FR" and "fr-CA" both
                // give the French name and every other language gets the default.
                string CurrentLanguage = System.Globalization.CultureInfo.CurrentCulture.Name.Substring(0, 2).ToUpper();

                switch (CurrentLanguage)
                {
                    case "FR":
                        return "Coffre Fort";
                    default:
                        return "Cabinet"; 
                }

            }

        }

        public App()
        {
            //Default culture to en-US                        
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");
            // This sets the default culture for threads that have no culture of their own, so it
            // comes before any page is built.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = ci;

            InitializeComponent();

            // Starts with no client, so CanCreateNewPostLoginPart is false until a client is
            // assigned.
            YogaClient = null;

            MainPage = new MainTabContainerPage();
        }

        /// <summary>
        /// Runs on every start. Only the first launch of a new build, not the very first install,
        /// resets the failed-login flag and the active user.
        /// </summary>
        protected override void OnStart()
        {
            string CurType = VersionTracking.CurrentVersion;
            string PrevType = VersionTracking.PreviousBuild;

            if (VersionTracking.IsFirstLaunchEver)
            {

            }
            else if (VersionTracking.IsFirstLaunchForCurrentBuild)
            {
                Settings.LastLoginAttemptFailed = false;
                Settings.ActiveUserGuid = string.Empty;
            }
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
