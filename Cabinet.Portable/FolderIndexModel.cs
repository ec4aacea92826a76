namespace Cabinet.Portable
{
    /// <summary>Holds the list type of an index (IndiciesModel.ListType).</summary>
    public class FolderIndexModel
    {
        public enum ListTypeEnum
        {
            NoList = 0,
            PickOnly = 1,
            PickWithFreeType = 2
        }
    }
}
