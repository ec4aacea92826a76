/*
 * Gives view models change notification and a shared link-opening command. SetProperty writes a
 * new value only when it differs from the stored one, then raises PropertyChanged through the
 * overridable OnPropertyChanged. OpenUrlCommand maps a LinkTypes value to a fixed web address and
 * opens it with the platform launcher. Launch failures are reported to App Center and shown to the
 * user in an alert.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Galtarix.SellaLixMobile.Enums;
using Xamarin.Forms;
using EssentialLauncher = Xamarin.Essentials.Launcher;
using Microsoft.AppCenter.Crashes;
using IxbeLio;


namespace Galtarix.SellaLixMobile.Common
{
	public abstract class BindableBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

        private const string PrivacyPolicyLink = "https://www.vendor.example/legal/privacy";
        private const string TermsOfUseLink = "https://www.vendor.example/legal/terms-of-use";
        private const string SupportPortalLink = "https://support.vendor.example";
        private const string DocumentationLink = "https://docs.vendor.example/Portal/Products/en_US/SellaLix/12.2.0-tqza8tn68d/SellaLix.htm";

		private ICommand _openUrlCommand;
        /// <summary>
        /// The command is built on first access and then reused, so every binding gets the same
        /// instance.
        /// </summary>
        public ICommand OpenUrlCommand => _openUrlCommand ?? (_openUrlCommand = new Command(OpenUrlExecute));

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
		{
			// Equal values return false and raise no event. For example, setting 5 over 5 notifies
			// nothing.
			if (EqualityComparer<T>.Default.Equals(storage, value))
			{
				return false;
			}

			// The field is assigned before notifying, so handlers that read the property see the
			// new value.
			storage = value;
			RaisePropertyChanged(propertyName);
			return true;
		}

		protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(storage, value))
			{
				return false;
			}

			storage = value;
			// The callback runs after the field changes but before listeners are notified.
			onChanged?.Invoke();
			RaisePropertyChanged(propertyName);
			return true;
		}

		protected void RaisePropertyChanged([CallerMemberName]string propertyName = null)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
		{
			PropertyChanged?.Invoke(this, args);
		}
        
        private async void OpenUrlExecute(object param)
        {
            // The parameter must be a boxed LinkTypes. Any other value makes this cast throw, and
            // the cast sits outside the try block.
            LinkTypes linkType = (LinkTypes)param;
            string url;
            switch (linkType)
            {
                case LinkTypes.PrivacyPolicy:
                    url = PrivacyPolicyLink;
                    break;
                case LinkTypes.TermsOfUse:
                    url = TermsOfUseLink;
                    break;
                case LinkTypes.SupportPortal:
                    url = SupportPortalLink;
                    break;
                case LinkTypes.Documentation:
                    url = DocumentationLink;
                    break;
                // Any unmapped link type returns without opening anything.
                default:
                    return;
            }

            try
            {
                await EssentialLauncher.OpenAsync(new Uri(url));
            }
            catch (Exception ex)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>()
                {
                    {"LinkType", param.ToString()}
                };
                // The link type name is attached to the error report as a property.
                Crashes.TrackError(ex, properties);

                // The exception message is shown in an alert on the current main page.
                await Application.Current.MainPage.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }
    }
}
