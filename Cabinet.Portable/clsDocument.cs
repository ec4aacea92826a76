/*
 * Wraps the document calls. Metadata calls post to the Document area through PostAsync, while
 * content travels through FileTransfer URLs built by TransferUrl: previews and files download into
 * memory streams with progress, and check-ins and new documents upload raw bytes. ProgressCallback
 * is wrapped as Action<long, long> for DownloadAsync; uploads report no progress. Every failure
 * surfaces as an exception, and a 401 also raises InvalidTokenEvent.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cabinet.Portable.Enumerations;
using Cabinet.Portable.Models;
using Cabinet.Portable.Models.Document;
using Newtonsoft.Json;

namespace Cabinet.Portable
{
    public class clsDocument
    {
        /// <summary>Reports transfer progress in bytes.</summary>
        public delegate void ProgressCallback(long Position, long Total);

        /// <summary>Criteria "cmd:like:contains:text"; TabID 0 = all tabs; PageNumber from 1; SortDirection 0 ascending, 1 descending. The last three are passed through (the app sends 0, "", "").</summary>
        public Task<List<DocumentModel>> GetDocumentsAsync(string url, string token, CancellationToken ct, int CabinetID, int FolderID, string Criteria, int TabID, int PageNumber, int PageSize, DocumentSortOn SortOn, int SortDirection, int Reserved1, string Reserved2, string Reserved3)
            => clsCabinetCommon.PostAsync<List<DocumentModel>>(url, token, ct, "Document", "GetDocuments", new { CabinetID, FolderID, Criteria, TabID, PageNumber, PageSize, SortOn, SortDirection, Reserved1, Reserved2, Reserved3 });

        /// <summary>The attachments of a document.</summary>
        public Task<List<DocumentModel>> GetChildDocumentsAsync(string url, string token, CancellationToken ct, int CabinetID, int ParentDocumentID)
            => clsCabinetCommon.PostAsync<List<DocumentModel>>(url, token, ct, "Document", "GetChildDocuments", new { CabinetID, ParentDocumentID });

        /// <summary>
        /// Fetches one row, which lets a caller reread StatusID to see whether a document is now
        /// checked out.
        /// </summary>
        public Task<DocumentModel> GetDocumentAsync(string url, string token, CancellationToken ct, int CabinetID, int DocumentID)
            => clsCabinetCommon.PostAsync<DocumentModel>(url, token, ct, "Document", "GetDocument", new { CabinetID, DocumentID });

        public Task<DocumentInfoModel> GetDocumentInfoAsync(string url, string token, CancellationToken ct, int CabinetID, int DocumentID)
            => clsCabinetCommon.PostAsync<DocumentInfoModel>(url, token, ct, "Document", "GetDocumentInfo", new { CabinetID, DocumentID });

        /// <summary>
        /// Pages are numbered from 1, so valid preview page numbers run from 1 to this count.
        /// </summary>
        public Task<int> GetDocumentPageCountAsync(string url, string token, CancellationToken ct, int CabinetID, int DocumentID)
            => clsCabinetCommon.PostAsync<int>(url, token, ct, "Document", "GetDocumentPageCount", new { CabinetID, DocumentID });

        /// <summary>One page (from 1) as a PNG image.</summary>
        public async Task<Stream> GetDocumentPreviewAsync(string url, string token, CancellationToken ct, int CabinetID, int DocumentID, int PageNumber, ProgressCallback Callback, ExtractionColorMode ColorMode, ExtractionSizeMode SizeMode)
        {
            // ColorMode and SizeMode are sent as their member names, not numbers; rotation is
            // always 0 and the format always png.
            string address = clsCabinetCommon.TransferUrl(url, token, "getpreview", "CabinetID", CabinetID, "DocumentID", DocumentID, "PageNumber", PageNumber,
                "ColorMode", ColorMode.ToString(), "SizeMode", SizeMode.ToString(), "RotationDegress", 0, "ImageFormat", "png");
            // The callback is wrapped only when present, so a null Callback makes DownloadAsync
            // skip reporting; the returned MemoryStream is the caller's to dispose.
            return await clsCabinetCommon.DownloadAsync(address, ct, Callback == null ? null : new System.Action<long, long>(Callback));
        }

        /// <summary>The file content as a seekable stream at position 0.</summary>
        public async Task<Stream> DownloadDocumentAsync(string url, string token, CancellationToken ct, DocumentModel doc, ProgressCallback Callback)
        {
            // VersionID is always sent as -1, and ExtensionName goes along with its leading dot; a
            // null doc throws before any request is made.
            string address = clsCabinetCommon.TransferUrl(url, token, "getdocument", "CabinetID", doc.CabinetID, "DocumentID", doc.DocumentID, "VersionID", -1, "FileExtension", doc.ExtensionName);
            return await clsCabinetCommon.DownloadAsync(address, ct, Callback == null ? null : new System.Action<long, long>(Callback));
        }

        /// <summary>Stores <paramref name="Content"/> as the new content and clears the checkout. The stream is left open.</summary>
        public async Task<bool> CheckInDocumentAsync(string url, string token, CancellationToken ct, int CabinetID, int DocumentID, string Comment, string FileExtension, Stream Content)
        {
            // Comment and FileExtension are escaped into the query string, and a null Comment is
            // sent empty.
            string address = clsCabinetCommon.TransferUrl(url, token, "checkindocument", "CabinetID", CabinetID, "DocumentID", DocumentID, "Comment", Comment, "FileExtension", FileExtension);
            // The upload's file name is "checkin" plus the extension, so ".docx" gives
            // "checkin.docx"; the reply body must be a JSON boolean, and the response is disposed
            // after it is read.
            using (var response = await clsCabinetCommon.UploadAsync(address, ct, Content, "checkin" + FileExtension))
                return JsonConvert.DeserializeObject<bool>(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Right is serialized with the rest of the arguments into the JSON body alongside
        /// CabinetID.
        /// </summary>
        public Task<List<RightsModel>> GetDocumentsClassesAsync(string url, string token, CancellationToken ct, int CabinetID, enumRights Right)
            => clsCabinetCommon.PostAsync<List<RightsModel>>(url, token, ct, "Document", "GetDocumentsClasses", new { CabinetID, Right });

        public Task<List<RetentionModel>> GetDocumentsRetentionAsync(string url, string token, CancellationToken ct)
            => clsCabinetCommon.PostAsync<List<RetentionModel>>(url, token, ct, "Document", "GetDocumentsRetention", new { });

        /// <summary>
        /// Uses PostAsync&lt;object&gt; because only completion matters; awaiting the Task still
        /// surfaces server errors as exceptions.
        /// </summary>
        public Task SetDocumentKeywordsAsync(string url, string token, CancellationToken ct, int CabinetID, int DocumentID, List<DocumentKeywordModel> Keywords)
            => clsCabinetCommon.PostAsync<object>(url, token, ct, "Document", "SetDocumentKeywords", new { CabinetID, DocumentID, Keywords });

        /// <summary>Creates an empty document from a template; returns the new DocumentID.</summary>
        public Task<int> CreateDocumentFromTemplateAsync(string url, string token, CancellationToken ct, int CabinetID, int FolderID, string Title, string Title2, int ManagerID, int ExtensionID, int TabID, int SecurityID, int DocumentVersions, int TemplateID, int RetentionID)
            => clsCabinetCommon.PostAsync<int>(url, token, ct, "Document", "CreateDocumentFromTemplate", new { CabinetID, FolderID, Title, Title2, ManagerID, ExtensionID, TabID, SecurityID, DocumentVersions, TemplateID, RetentionID });

        /// <summary>Uploads a new document as the app's own upload does; returns the new DocumentID.</summary>
        public async Task<int> AddDocumentAsync(string url, string token, CancellationToken ct, int CabinetID, int FolderID, int TabID, int ExtensionID, int ManagerID, int ParentID, int SecurityID, int TemplateID, int RetentionID, string Title, string ExtensionName, Stream Content)
        {
            // The query carries Title but not ExtensionName; the extension reaches the server only
            // through the upload's file name.
            string address = clsCabinetCommon.TransferUrl(url, token, "createdocument", "CabinetID", CabinetID, "FolderID", FolderID, "Title", Title, "ManagerID", ManagerID,
                "ExtensionID", ExtensionID, "ParentID", ParentID, "TabID", TabID, "SecurityID", SecurityID, "TemplateID", TemplateID, "RetentionID", RetentionID);
            // The file name is the title with its spaces removed, followed by the extension: "Q3
            // Report" and ".pdf" give "Q3Report.pdf". The new id comes from the first DocumentID
            // response header; a missing header makes GetValues throw, and a non-numeric value
            // makes int.Parse throw.
            using (var response = await clsCabinetCommon.UploadAsync(address, ct, Content, (Title ?? "").Replace(" ", "") + ExtensionName))
                return int.Parse(response.Headers.GetValues("DocumentID").First());
        }
    }
}
