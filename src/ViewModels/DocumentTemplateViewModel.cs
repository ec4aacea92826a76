namespace IxbeLio.ViewModels
{
    /// <summary>
    /// A document template as the template picker shows it, with the manager, extension,
    /// retention and security the new document gets from it.
    /// </summary>
    public class DocumentTemplateViewModel
    {
        public string TemplateName { get; set; }
        public int TemplateID { get; set; }
        public string TemplateManagerName { get; set; }
        public string TemplateExtensionName { get; set; }
        public string ManagerType { get; set; }
        public int ManagerID { get; set; }
        public int ExtensionID { get; set; }
        public int RetentionID { get; set; }
        public int DocumentSecurityID { get; set; }

        public string DisplayIcon
        {
            get { return DocumentViewModel.GetImageIconForExtension(TemplateExtensionName); }
        }
    }
}
