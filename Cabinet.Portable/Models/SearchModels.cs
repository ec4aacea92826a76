/*
 * Defines the input and output of a search. SearchInputModel chooses which kinds of search run and
 * how loosely text is matched; SearchResultModel keeps the hits of each kind in a separate list.
 * Document hits by text and by title share DocumentHit, and folder hits by index use FolderHit.
 * The result lists start empty, so a kind that returned nothing can be iterated without a null
 * check when the reply leaves it out.
 */
using System.Collections.Generic;

namespace Cabinet.Portable.Models.Search
{
    public class SearchModel
    {
        public class SearchInputModel
        {
            /// <summary>Only cabinets whose name contains this (empty = all).</summary>
            public string CabinetSearchString { get; set; }
            public string ItemSearchString { get; set; }
            public bool DoFolderSearch { get; set; }
            public bool DoDocumentFTSSearch { get; set; }
            public bool DoDocumentTitleSearch { get; set; }
            public bool FuzzyEnabled { get; set; }
            public int FuzzySensitivity { get; set; }
            public bool PhonicEnabled { get; set; }
            public bool SearchKeyWords { get; set; }
            public int LimitHits { get; set; }
        }

        public class SearchResultModel
        {
            public List<DocumentHit> DocumentText { get; set; } = new List<DocumentHit>();
            public List<DocumentHit> DocumentTitle { get; set; } = new List<DocumentHit>();
            public List<FolderHit> FolderIndexes { get; set; } = new List<FolderHit>();
        }

        /// <summary>
        /// A hit carries CabinetID and DocumentID, which is exactly the pair
        /// clsDocument.GetDocumentAsync takes to fetch the full DocumentModel.
        /// </summary>
        public class DocumentHit
        {
            public int CabinetID { get; set; }
            public int FolderID { get; set; }
            public int DocumentID { get; set; }
            public string Title { get; set; }
            public string Extension { get; set; }
            public int StatusID { get; set; }
            public int BookmarkID { get; set; }
        }

        /// <summary>
        /// CabinetID and FolderID together locate the folder; DefaultFolderName and
        /// ReferenceFolderName are the values of the cabinet's default and reference indexes.
        /// </summary>
        public class FolderHit
        {
            public int CabinetID { get; set; }
            public int FolderID { get; set; }
            public string DefaultFolderName { get; set; }
            public string ReferenceFolderName { get; set; }
            public int StatusID { get; set; }
            public int BookmarkID { get; set; }
        }
    }
}
