namespace IxbeLio.Common
{
    /// <summary>
    /// The BindingContext a CustomSearchEntry reads its look from: whether it draws a border and
    /// which action key the keyboard shows.
    /// </summary>
    public class EntryBindableClass
    {
        public enum enumKeyBoardToShow
        {
            Go,
            Search,
            Done,
            Default
        }

        public bool ShowBorder { get; set; }

        public enumKeyBoardToShow KeyBoardToShow { get; set; }
    }
}
