/*
 * Picks which of five settable data templates shows a folder index entry, first by the entry's
 * list type and then by its TypeID. Within each of the three handled list types, the Date field
 * type maps to DateTemplate and TypeID 6 to IDTemplate. TypeID 1 is the case that varies, giving
 * the text, pick-only combo or pick-and-free-type combo template. Any unmatched value or any
 * exception falls back to TextTemplate.
 */
using System;
using Xamarin.Forms;
using IxbeLio.ViewModels;
using static Cabinet.Portable.FolderIndexModel;
using Cabinet.Portable.Models.FolderIndexingSupportModel;

namespace IxbeLio.UI.Folder
{
    public class IndexDataTemplateSelector : DataTemplateSelector
    {

        public DataTemplate IDTemplate { get; set; }

        public DataTemplate TextTemplate { get; set; }

        public DataTemplate DateTemplate { get; set; }

        public DataTemplate ComboPickOnlyTemplate { get; set; }

        public DataTemplate ComboPickAndFreeTypeTemplate { get; set; }

        /// <summary>
        /// Returns whichever template property matches, so an unassigned property yields null for
        /// that case.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            try
            {
                // An item that is not a FolderIndexViewModel becomes null here, and so does a null
                // IndexModel later; either makes the switch throw, and the catch then returns
                // TextTemplate.
                FolderIndexViewModel fivm = item as FolderIndexViewModel;
                switch (fivm.IndexModel.ListType)
                {
                    case ListTypeEnum.NoList:
                        switch (fivm.IndexModel.TypeID)
                        {
                            case 1: return TextTemplate;
                            case (int)FieldType.Date: return DateTemplate;
                            case 6: return IDTemplate;
                            default: return TextTemplate;
                        }
                    case ListTypeEnum.PickOnly:
                        switch (fivm.IndexModel.TypeID)
                        {
                            // The same TypeID 1 gives TextTemplate when there is no list, but the
                            // pick-only combo here.
                            case 1: return ComboPickOnlyTemplate;
                            case (int)FieldType.Date: return DateTemplate;
                            case 6: return IDTemplate;
                            default: return TextTemplate;
                        }

                    case ListTypeEnum.PickWithFreeType:
                        switch (fivm.IndexModel.TypeID)
                        {
                            case 1: return ComboPickAndFreeTypeTemplate;
                            case (int)FieldType.Date: return DateTemplate;
                            case 6: return IDTemplate;
                            default: return TextTemplate;
                        }
                    // List types other than the three above skip the TypeID check entirely.
                    default: return TextTemplate;
                }
            }
            catch(Exception)
            {
                return TextTemplate;
            }
        }
    }
}
