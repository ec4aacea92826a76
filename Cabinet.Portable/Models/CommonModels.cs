/*
 * Defines the data shapes exchanged with the document server as JSON. PostAsync in
 * clsCabinetCommon serializes a call's arguments and deserializes the answer into these classes
 * with Newtonsoft.Json, which matches properties by name. The classes hold no behavior apart from
 * ToString overrides that return the display text, so lists of repositories, sensitivities,
 * indexes, pick-list items, rights and retentions can be bound directly to list controls.
 * Collection properties start as empty lists, so a reply that leaves a list out still gives an
 * empty collection instead of null.
 */
using System;
using System.Collections.Generic;
using Cabinet.Portable.Enumerations;

namespace Cabinet.Portable.Models
{
    public class SessionModel
    {
        /// <summary>The session token, or "LoginFailed" when the sign-in was rejected (the reason is in Info).</summary>
        public string Token { get; set; }
        public string Info { get; set; }
        public int UserID { get; set; }
        public string UserName { get; set; }
        public string CustomerCode { get; set; }
    }

    public class RepositoryModel
    {
        public int RepositoryID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A list control shows the repository's Name; if Name is null, the item shows no text.
        /// </summary>
        public override string ToString() => Name;
    }

    /// <summary>
    /// Returned by clsCabinet.GetCabinetsAsync and GetCabinetAsync; DefaultIndex and ReferenceIndex
    /// hold IndexID values of the same kind as IndiciesModel.IndexID.
    /// </summary>
    public class CabinetModel
    {
        public int CabinetID { get; set; }
        public string Name { get; set; }
        public int RepositoryID { get; set; }
        public string RepositoryName { get; set; }
        public DateTime CreateDateTime { get; set; }
        public DateTime ModifyDateTime { get; set; }
        public bool IsReadOnly { get; set; }
        /// <summary>IndexID of the cabinet's default (name) index.</summary>
        public int DefaultIndex { get; set; }
        /// <summary>IndexID of the cabinet's reference index.</summary>
        public int ReferenceIndex { get; set; }
        public int UniqueIndex { get; set; }
    }

    public class TraceModel
    {
        public virtual string Remarks { get; set; }
        public DateTime CreateDateTime { get; set; }
        public string SourceName { get; set; }
        public string DestinationName { get; set; }
        public string StatusName { get; set; }
        public string ActionName { get; set; }
        public string ActionUserName { get; set; }
    }

    /// <summary>
    /// Gathers everything shown about one folder into four lists that arrive together: its index
    /// values, its trace rows, its notes and one or more extra-info rows.
    /// </summary>
    public class FolderInfoModel
    {
        public List<FolderInfoIndexesModel> FolderIndexes { get; set; } = new List<FolderInfoIndexesModel>();
        public List<TraceModel> FolderTrace { get; set; } = new List<TraceModel>();
        public List<FolderNoteModel> FolderNotes { get; set; } = new List<FolderNoteModel>();
        public List<FolderExtraInfoModel> FolderExtraInfo { get; set; } = new List<FolderExtraInfoModel>();

        public class FolderInfoIndexesModel
        {
            public int IndexID { get; set; }
            public string IndexName { get; set; }
            /// <summary>
            /// Kept as text whatever Type says, so a consumer converts it by Type; for example,
            /// Type 5 holds a date in string form.
            /// </summary>
            public string IndexValue { get; set; }
            /// <summary>2 integer, 3 decimal, 4 currency, 5 date (FolderIndexingSupportModel.FieldType); 1 text.</summary>
            public int Type { get; set; }
        }

        public class FolderNoteModel
        {
            public int NoteID { get; set; }
            public int CabinetID { get; set; }
            public int FolderID { get; set; }
            public bool IsAlert { get; set; }
            public DateTime CreateDateTime { get; set; }
            public string Description { get; set; }
            public string Note { get; set; }
            public NoteType NoteType { get; set; }
        }

        public class FolderExtraInfoModel
        {
            public string RepositoryName { get; set; }
            public string CabinetName { get; set; }
            public DateTime ContentChanged { get; set; }
            public int DocumentCount { get; set; }
            public string CreatedBy { get; set; }
            public DateTime CreatedOn { get; set; }
            public string UpdatedBy { get; set; }
            public DateTime UpdatedOn { get; set; }
            public string LockedBy { get; set; }
            public DateTime LockedOn { get; set; }
            public int StatusID { get; set; }
            public string FolderAccess { get; set; }
            public string TransferAccess { get; set; }
            public string SecurityName { get; set; }
            public string CurrentStatus { get; set; }
            public string StatusUserName { get; set; }
        }
    }

    public class FolderSensitivityModel
    {
        public int ClassID { get; set; }
        public string Description { get; set; }
        public override string ToString() => Description;
    }

    /// <summary>
    /// Carries the values for creating or editing a folder; each index travels as one string, so
    /// IndexID 7 with the value "Smith" becomes "7|Smith".
    /// </summary>
    public class FolderCreateEditModel
    {
        public int CabinetID { get; set; }
        public int FolderID { get; set; }
        public int SecurityID { get; set; }
        /// <summary>Entries "IndexID|value".</summary>
        public List<string> Indexes { get; set; }

        public FolderCreateEditModel()
        {
            // Set in the constructor so callers can Add entries right after new; a deserialized
            // null for Indexes would still replace this list.
            Indexes = new List<string>();
        }
    }

    public class IndiciesModel
    {
        public int IndexID { get; set; }
        public int CabinetID { get; set; }
        public string Name { get; set; }
        /// <summary>1 text, 2 integer, 3 decimal, 4 currency, 5 date, 6 button.</summary>
        public int TypeID { get; set; }
        public FolderIndexModel.ListTypeEnum ListType { get; set; }
        public override string ToString() => Name;
    }

    public class IndexPickListItemModel
    {
        public int CabinetID { get; set; }
        public int IndexID { get; set; }
        public string IndexText { get; set; }
        public override string ToString() => IndexText;
    }

    public class NoteModel
    {
        public int NoteID { get; set; }
        public int CabinetID { get; set; }
        public int FolderID { get; set; }
        public string Note { get; set; }
        public string Description { get; set; }
        public bool IsAlert { get; set; }
        public DateTime CreateDateTime { get; set; }
        public NoteType NoteType { get; set; }
    }

    public class TabModel
    {
        public int TabID { get; set; }
        public int CabinetID { get; set; }
        public int TabOrder { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Returned by clsDocument.GetDocumentsClassesAsync; ToString gives Description so the classes
    /// can fill a picker directly.
    /// </summary>
    public class RightsModel
    {
        public int ClassID { get; set; }
        /// <summary>1 = document class.</summary>
        public int TypeID { get; set; }
        public string Description { get; set; }
        public override string ToString() => Description;
    }

    /// <summary>
    /// Returned by clsDocument.GetDocumentsRetentionAsync; the chosen RetentionID is what
    /// CreateDocumentFromTemplateAsync and AddDocumentAsync take.
    /// </summary>
    public class RetentionModel
    {
        /// <summary>0 = none.</summary>
        public int RetentionID { get; set; }
        public string Description { get; set; }
        public override string ToString() => Description;
    }

    /// <summary>
    /// Has no ToString override, so a list control bound to these rows shows the type's full name
    /// unless a display member is set.
    /// </summary>
    public class ExtensionModel
    {
        public int ExtensionID { get; set; }
        public string Extension { get; set; }
    }

    /// <summary>
    /// Like ExtensionModel, it has no ToString override, so binding it needs an explicit display
    /// member such as Name.
    /// </summary>
    public class ManagerModel
    {
        public int ManagerID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }

    public class CommonTwoItemModel
    {
        public string DataName { get; set; }
        public string DataValue1 { get; set; }
    }

    /// <summary>
    /// One row serves both kinds of favorite: a folder favorite has DocumentID 0 and Label
    /// "Folder", while DocumentTitle and Extension belong to a document favorite.
    /// </summary>
    public class FavoriteModel
    {
        public int ID { get; set; }
        public int CabinetID { get; set; }
        public int FolderID { get; set; }
        /// <summary>0 for a folder favorite.</summary>
        public int DocumentID { get; set; }
        public int UserID { get; set; }
        public string Name { get; set; }
        /// <summary>"Folder" or "Document".</summary>
        public string Label { get; set; }
        public string DocumentTitle { get; set; }
        public string Extension { get; set; }
        public string DefaultFolderName { get; set; }
        public int StatusID { get; set; }
        public int StatusUserID { get; set; }
        public string StatusUserName { get; set; }
    }

    /// <summary>A document checked out by the current user.</summary>
    public class CheckoutModel
    {
        /// <summary>
        /// CabinetID and DocumentID are the pair that clsCheckout's CheckoutDocumentAsync and
        /// UndoCheckoutDocumentAsync take to act on this row.
        /// </summary>
        public int CabinetID { get; set; }
        public int FolderID { get; set; }
        public int DocumentID { get; set; }
        public int BookmarkID { get; set; }
        public string Title { get; set; }
        public string ExtensionName { get; set; }
    }
}
