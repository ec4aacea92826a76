/*
 * Shows a trace record in a cell with fixed captions for each field. Remarks is observable:
 * setting it raises PropertyChanged for both Remarks and the Notes caption, so bound views re-read
 * both.
 */
using Cabinet.Portable.Models;
using System;
using Xamarin.Forms;

namespace IxbeLio.ViewModels
{
    public class TraceViewModel : TraceModel, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Captions are constant strings and raise no notifications of their own.
        /// </summary>
        public string GetFromLabel { get { return "From:"; } }
        public string GetToLabel { get { return "To:"; } }
        public string GetActionLabel { get { return "Action:"; } }
        public string GetActionUserLabel { get { return "Action User:"; } }
        public string GetNotesLabel { get { return "Notes:"; } }

        //Remarks
        public override string Remarks
        {
            get{ return base.Remarks; }
            set {
                base.Remarks = value;
                NotifyPropertyChanged(nameof(TraceViewModel.Remarks));
                NotifyPropertyChanged(nameof(TraceViewModel.GetNotesLabel));
            }
        }

        //All the Property Changed Stuff and Needed Methods
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // With no subscribers, the notification is skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
