/*
 * Fetches a cabinet's templates and a template's data set, and sends segments for the server to
 * fill. Each of these is one clsCabinetCommon.PostAsync call under "Template".
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cabinet.Portable.Models.TemplateModel;

namespace Cabinet.Portable
{
    /// <summary>
    /// The two GetTemplatesAsync overloads differ only in the type of their last argument. A bool
    /// selects the overload that answers a whole Document; a string selects the one that answers a
    /// list for one extension.
    /// </summary>
    public class clsTemplate
    {
        /// <summary>All templates of the cabinet with their Extensions rows. Body {CabinetID, TemplatesOnly}.</summary>
        public Task<Document> GetTemplatesAsync(string url, string token, CancellationToken ct, int CabinetID, bool TemplatesOnly)
            => clsCabinetCommon.PostAsync<Document>(url, token, ct, "Template", "GetTemplates", new { CabinetID, TemplatesOnly });

        /// <summary>The templates for one file extension (no dot). Same endpoint; body {CabinetID, FileExtension}, answer a list.</summary>
        public Task<List<Document.Template>> GetTemplatesAsync(string url, string token, CancellationToken ct, int CabinetID, string FileExtension)
            => clsCabinetCommon.PostAsync<List<Document.Template>>(url, token, ct, "Template", "GetTemplates", new { CabinetID, FileExtension });

        /// <summary>
        /// Every argument is sent in the body: ManagerType and FileExtension as text, AcceptRemarks
        /// as a bool. The answer is read as the template's DocumentSegments.
        /// </summary>
        public Task<DocumentSegments> GetTemplateDataSetAsync(string url, string token, CancellationToken ct, int TemplateID, int CabinetID, int FolderID, int DocumentID, string ManagerType, string FileExtension, bool AcceptRemarks)
            => clsCabinetCommon.PostAsync<DocumentSegments>(url, token, ct, "Template", "GetTemplateDataSet", new { TemplateID, CabinetID, FolderID, DocumentID, ManagerType, FileExtension, AcceptRemarks });

        /// <summary>The segments with PrePopulated filled in.</summary>
        public Task<List<DocumentSegments.Segment>> SetPrePopulatedSegmentValuesAsync(string url, string token, CancellationToken ct, int CabinetID, int FolderID, int TabID, int ManagerID, List<DocumentSegments.Segment> Segments)
            => clsCabinetCommon.PostAsync<List<DocumentSegments.Segment>>(url, token, ct, "Template", "SetPrePopulatedSegmentValues", new { CabinetID, FolderID, TabID, ManagerID, Segments });
    }
}
