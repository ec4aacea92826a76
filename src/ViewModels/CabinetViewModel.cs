using Cabinet.Portable.Models;
using System.Windows.Input;
using Xamarin.Forms;

namespace IxbeLio.ViewModels
{
    /// <summary>
    /// Adds change notices to the cabinet model so the cabinet list cells can bind to the
    /// selection colour and the information command.
    /// </summary>
    public class CabinetViewModel : CabinetModel, System.ComponentModel.INotifyPropertyChanged
    {
        public CabinetViewModel()
        {
            TheCellsBackGroundColor = Color.Transparent;
            //
            ShowCabinetInformationCommand = new Command<CabinetViewModel>((CabinetVWMdl) => {
                // Sends this instance, not the command parameter, so subscribers always get the
                // cabinet that owns the command.
                MessagingCenter.Send<CabinetViewModel>(this, "ShowCabinetInformation");
            });
        }
        ~CabinetViewModel()
        {
            ShowCabinetInformationCommand = null;
        }

        public ICommand ShowCabinetInformationCommand { get; protected set; }
        //Properties
        private Color _TheCellsBackGroundColor;
        public Color TheCellsBackGroundColor
        {
            get { return _TheCellsBackGroundColor; }
            set { _TheCellsBackGroundColor = value; NotifyPropertyChanged(); }
        }

        //All the Property Changed Stuff and Needed Methods
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
