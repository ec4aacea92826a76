/*
 * Describes documents as the server returns them. DocumentModel is the row from clsDocument's
 * list, single-document and attachment calls, and DownloadDocumentAsync reads CabinetID,
 * DocumentID and ExtensionName from it to build the transfer address. DocumentInfoModel bundles
 * the details, keywords and trace of one document into lists that start empty. Keywords reuse
 * DocumentKeywordModel, the same type SetDocumentKeywordsAsync sends back.
 */
using System;
using System.Collections.Generic;

namespace Cabinet.Portable.Models.Document
{
    public class DocumentModel
    {
        public int CabinetID { get; set; }
        public int FolderID { get; set; }
        public int DocumentID { get; set; }
        public string Title { get; set; }
        /// <summary>With the leading dot, e.g. ".pdf".</summary>
        public string ExtensionName { get; set; }
        /// <summary>13 = checked out (Enumerations.Status.CheckedOut).</summary>
        public int StatusID { get; set; }
        public int StatusUserID { get; set; }
        public string StatusUserName { get; set; }
        public long FileSize { get; set; }
        public int BookmarkID { get; set; }
        /// <summary>
        /// DocumentCount and TotalDocumentCount come back on every row of a list reply; nothing
        /// here derives them.
        /// </summary>
        public int DocumentCount { get; set; }
        public int TotalDocumentCount { get; set; }
        public bool HasAttachments { get; set; }
    }

    public class DocumentKeywordModel
    {
        public string Keyword { get; set; }
    }

    public class DocumentInfoModel
    {
        public List<DocumentInformationModel> Info { get; set; } = new List<DocumentInformationModel>();
        public List<DocumentKeywordModel> Keywords { get; set; } = new List<DocumentKeywordModel>();
        public List<TraceModel> Trace { get; set; } = new List<TraceModel>();

        /// <summary>
        /// Several ids here (RetentionID, StatusID, TemplateID) are strings, unlike the int fields
        /// of DocumentModel, so comparing them with those fields needs parsing; for example, "13"
        /// must become 13 before it is checked against the checked-out status.
        /// </summary>
        public class DocumentInformationModel
        {
            public string DocumentTitle { get; set; }
            public string RepositoryName { get; set; }
            public string CabinetName { get; set; }
            public string DefaultFolderName { get; set; }
            public string TabName { get; set; }
            public string CreateUserName { get; set; }
            public string ModifyUserName { get; set; }
            public string Extension { get; set; }
            public DateTime CreateDateTime { get; set; }
            public DateTime ModifyDateTime { get; set; }
            public DateTime OriginalDateTime { get; set; }
            public string ManagerName { get; set; }
            public string RetentionID { get; set; }
            public DateTime RetentionExpireDate { get; set; }
            public string FormattedFileSize { get; set; }
            public string SecurityName { get; set; }
            public string StatusID { get; set; }
            public string StatusName { get; set; }
            public string StatusUserName { get; set; }
            public string UserRights { get; set; }
            public string TemplateID { get; set; }
            public string TemplateName { get; set; }
        }
    }
}
