/*
 * Picks a cell template for each document segment by its numeric segment type, falling back to the
 * text template.
 */
using IxbeLio.ViewModels;
using System;
using Xamarin.Forms;

namespace IxbeLio.UI.Templates
{
    public class IndexDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TextTemplate { get; set; }
        public DataTemplate DateTemplate { get; set; }
        public DataTemplate ComboPickOnlyTemplate { get; set; }
        public DataTemplate ComboPickAndFreeTypeTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            try
            {
                // A null item, or one that is not a DocumentSegment, gives null here, so the next
                // line throws and the catch returns TextTemplate.
                DocumentSegment docSegment = item as DocumentSegment;
                if (docSegment.SegmentType == 1)
                {
                    return ComboPickOnlyTemplate;
                }
                if (docSegment.SegmentType == 2)
                {
                    return ComboPickAndFreeTypeTemplate;
                }
            }
            catch (Exception)
            {
                return TextTemplate;
            }

            // Any other segment type, such as 0 or 3, gets TextTemplate.
            return TextTemplate;
        }
    }
}
