using System.Collections.Generic;
using Xamarin.Forms;
using SegmentListItem = Cabinet.Portable.Models.TemplateModel.DocumentSegments.SegmentList;

namespace IxbeLio.ViewModels
{
    /// <summary>
    /// One title segment of a document template as the segment list edits it. SegmentValue
    /// notifies, so a value chosen in the pick list shows in the row at once.
    /// </summary>
    public class DocumentSegment : System.ComponentModel.INotifyPropertyChanged
    {
        public string SegmentName { get; set; }
        public string SegmentSample { get; set; }
        public string TemplateRegEx { get; set; }
        public bool IsRequired { get; set; }
        /// <summary>
        /// 1 = pick only, 2 = pick or type, anything else = typed text.
        /// </summary>
        public int SegmentType { get; set; }
        public List<SegmentListItem> SegmentList { get; set; }

        /// <summary>
        /// The pick-only picker's choice: the list item whose text is SegmentValue. Picking an item
        /// stores its text, as SegmentValue is a string.
        /// </summary>
        public SegmentListItem SelectedListItem
        {
            get { return SegmentList?.Find(i => i.SegmentText == SegmentValue); }
            set { SegmentValue = value?.SegmentText; }
        }

        private string _SegmentValue;
        public string SegmentValue
        {
            get { return _SegmentValue; }
            set { _SegmentValue = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Required segments show their name in red.
        /// </summary>
        public Color TextColor
        {
            get { return IsRequired ? Color.Red : Color.Default; }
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
