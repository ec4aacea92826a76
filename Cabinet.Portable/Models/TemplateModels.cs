/*
 * Describes a cabinet's templates and what filling one in requires. Document lists the templates
 * together with flat Extension rows, each naming a manager and a file extension and linked to its
 * template by TemplateID. DocumentSegments describes the title segments, their pick-list entries
 * linked by SegmentID, and the available tabs. The ids here feed CreateDocumentFromTemplateAsync
 * in clsDocument: TemplateID, ManagerID, ExtensionID, TabID, SecurityID and RetentionID.
 */
using System.Collections.Generic;

namespace Cabinet.Portable.Models.TemplateModel
{
    /// <summary>The templates of a cabinet and their manager/extension rows.</summary>
    public class Document
    {
        public List<Template> Templates { get; set; } = new List<Template>();
        /// <summary>
        /// Rows for every template sit in one list; the rows of a single template are those whose
        /// TemplateID matches Template.TemplateID.
        /// </summary>
        public List<Extension> Extensions { get; set; } = new List<Extension>();

        public class Template
        {
            public int TemplateID { get; set; }
            public string Description { get; set; }
            public int FirstListedManagerID { get; set; }
            public int FirstListedExtensionID { get; set; }
            public int RetentionID { get; set; }
            public int SecurityID { get; set; }
        }

        public class Extension
        {
            public int TemplateID { get; set; }
            public int ManagerID { get; set; }
            public int ExtensionID { get; set; }
            public int RetentionID { get; set; }
            public int SecurityID { get; set; }
            public string ManagerName { get; set; }
            public string ExtensionName { get; set; }
            public string Type { get; set; }
        }
    }

    /// <summary>What a template asks for: title segments, their pick lists and the tabs.</summary>
    public class DocumentSegments
    {
        public List<Segment> Segments { get; set; } = new List<Segment>();
        public List<SegmentList> SegmentLists { get; set; } = new List<SegmentList>();
        public List<Tab> Tabs { get; set; } = new List<Tab>();

        public class Segment
        {
            public int SegmentID { get; set; }
            public string Name { get; set; }
            public string Sample { get; set; }
            public string RegularExpression { get; set; }
            public string PrePopulated { get; set; }
            public bool IsRequired { get; set; }
            /// <summary>0 none, 1 pick only, 2 pick with free text.</summary>
            public int ListType { get; set; }
        }

        /// <summary>
        /// Entries for all segments share one list, so a segment's picker keeps the rows with its
        /// SegmentID; ToString returns SegmentText for display.
        /// </summary>
        public class SegmentList
        {
            public int ID { get; set; }
            public int SegmentID { get; set; }
            public string SegmentText { get; set; }
            public override string ToString() => SegmentText;
        }

        /// <summary>
        /// TabID is the value CreateDocumentFromTemplateAsync and AddDocumentAsync take to place
        /// the new document.
        /// </summary>
        public class Tab
        {
            public int TabID { get; set; }
            public string Name { get; set; }
        }
    }
}
