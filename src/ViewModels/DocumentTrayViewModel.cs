namespace IxbeLio.ViewModels
{
    /// <summary>
    /// One file kept in the device's document tray folder.
    /// </summary>
    public class DocumentTrayViewModel
    {
        public string Title { get; set; }
        /// <summary>
        /// The extension without the dot, e.g. "pdf".
        /// </summary>
        public string ExtensionName { get; set; }
        /// <summary>
        /// The file's full path on the device.
        /// </summary>
        public string FullPath { get; set; }

        public string GetDocumentImageIcon
        {
            get { return DocumentViewModel.GetImageIconForExtension(ExtensionName); }
        }
    }
}
