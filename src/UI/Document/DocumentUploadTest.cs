using System;
using IxbeLio.ViewModels;
using Xamarin.Forms;

namespace IxbeLio.UI.Document
{
    /// <summary>
    /// The page behind the hidden "Upload Test Page" button of the document settings page. It is
    /// opened modally for a folder, names that folder, and closes with its Close button or Back.
    /// </summary>
    public class DocumentUploadTest : ContentPage
    {
        private readonly Button btnClose;

        public DocumentUploadTest(FolderViewModel FVM)
        {
            Style = (Style)Application.Current.Resources["DefaultPageStyle"];
            Title = "Upload Test";

            btnClose = new Button
            {
                Text = "Close",
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            btnClose.Clicked += btnClose_Clicked;

            Content = new StackLayout
            {
                Padding = new Thickness(10, 20, 10, 10),
                Children =
                {
                    new Label { Text = "Upload Test", FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center },
                    new Label { Text = string.Format("Folder: {0} (cabinet {1}, folder {2})", FVM.DefaultIndex, FVM.CabinetID, FVM.FolderID) },
                    btnClose
                }
            };
        }

        private async void btnClose_Clicked(object sender, EventArgs e)
        {
            btnClose.Clicked -= btnClose_Clicked;
            await Navigation.PopModalAsync();
        }
    }
}
