/*
 * Fills a list with 100 sample folder items and, while the page is visible, pushes a new copy of
 * this page whenever a FolderViewModel sends the "OpenFolder" message. The subscription is added
 * in OnAppearing and removed in OnDisappearing, so a page that has been hidden stops reacting.
 */
using IxbeLio.UI.Folder;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using IxbeLio.ViewModels;
using Cabinet.Portable.Models;

namespace IxbeLio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyTestPage : ContentPage
    {
        public MyTestPage()
        {
            InitializeComponent();

            //  Dummy data
            ObservableCollection<FolderViewModel> CollAll = new ObservableCollection<FolderViewModel>();
            // Every item gets the same cabinet, indexes and document count.
            for (int i = 0; i < 100; i++)
            {
                CollAll.Add
                    (
                        new FolderViewModel()
                        {
                            CabinetInfo = new CabinetModel() { DefaultIndex = 0, ReferenceIndex = 1, Name="cab" },
                            Indexes = new string[] { "11a", "22b", "33c", "44d" },
                            DocumentCount = 22
                        }
                    );
            }
            this.lstFolders.ItemsSource = CollAll;
        }

        protected override void OnAppearing()
        {
            // The sender is ignored, so any folder opens an identical new page.
            MessagingCenter.Subscribe<FolderViewModel>(this, "OpenFolder", async (FolderViewModel sender) =>
            {
                MyTestPage newPage = new MyTestPage();
                await this.Navigation.PushAsync(newPage);
            });

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Same subscriber and message name as the subscription, so exactly that handler is
            // removed.
            MessagingCenter.Unsubscribe<FolderViewModel>(this, "OpenFolder");

            base.OnDisappearing();
        }
    }
}
