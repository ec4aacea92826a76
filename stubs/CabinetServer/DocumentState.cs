// Stand-in for the document-management server: its documents (with their files), tabs, document classes,
// retention options, managers, extensions and templates, kept in memory and loaded from Seed/documents.json
// and Seed/files.
using System.Text;
using Newtonsoft.Json;

namespace CabinetServer;

public class DocumentRecord
{
    public int DocumentID { get; set; }
    public int CabinetID { get; set; }
    public int FolderID { get; set; }
    /// <summary>The document this one is attached to, 0 for none.</summary>
    public int ParentID { get; set; }
    public int TabID { get; set; }
    public string Title { get; set; }
    /// <summary>Without the dot, e.g. "pdf".</summary>
    public string Extension { get; set; }
    public int ManagerID { get; set; }
    /// <summary>The document class (DocumentClassRecord.ClassID).</summary>
    public int SecurityID { get; set; }
    public int TemplateID { get; set; }
    public int RetentionID { get; set; }
    public int PageCount { get; set; }
    /// <summary>Seed only: the file under Seed/files holding the content.</summary>
    public string File { get; set; }
    [JsonIgnore]
    public byte[] Content { get; set; } = [];
    public List<string> Keywords { get; set; } = [];
    public List<TraceRecord> Trace { get; set; } = [];
    public int CreateUserID { get; set; }
    public int ModifyUserID { get; set; }
    public DateTime CreateDateTime { get; set; }
    public DateTime ModifyDateTime { get; set; }
    public DateTime OriginalDateTime { get; set; }
    public DateTime LastAccessedDateTime { get; set; }
    /// <summary>13 = checked out (by StatusUserID); 3/4 = routed privately/publicly.</summary>
    public int StatusID { get; set; }
    public int StatusUserID { get; set; }
}

public class TraceRecord
{
    public DateTime CreateDateTime { get; set; }
    public string ActionName { get; set; }
    public string ActionUserName { get; set; }
    public string SourceName { get; set; }
    public string DestinationName { get; set; }
    public string StatusName { get; set; }
    public string Remarks { get; set; }

    /// <summary>The row as the client library reads it.</summary>
    public Cabinet.Portable.Models.TraceModel ToModel() => new()
    {
        CreateDateTime = CreateDateTime,
        ActionName = ActionName,
        ActionUserName = ActionUserName,
        SourceName = SourceName,
        DestinationName = DestinationName,
        StatusName = StatusName,
        Remarks = Remarks
    };
}

public class TabRecord
{
    public int TabID { get; set; }
    public int CabinetID { get; set; }
    public int TabOrder { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
}

public class DocumentClassRecord
{
    public int ClassID { get; set; }
    public string Description { get; set; }
    /// <summary>1 = a document class.</summary>
    public int TypeID { get; set; }
    /// <summary>Cabinets it is offered in; empty = every cabinet.</summary>
    public List<int> CabinetIDs { get; set; } = [];
    /// <summary>Users who may file documents in it; empty = every user.</summary>
    public List<int> UserIDs { get; set; } = [];
}

public class RetentionRecord
{
    public int RetentionID { get; set; }
    public string Description { get; set; }
    /// <summary>Years a document is kept (0 = for ever).</summary>
    public int Years { get; set; }
}

public class ExtensionRecord
{
    public int ExtensionID { get; set; }
    /// <summary>Without the dot, e.g. "pdf".</summary>
    public string Extension { get; set; }
    /// <summary>The manager that opens it.</summary>
    public int ManagerID { get; set; }
}

public class TemplateRecord
{
    public int TemplateID { get; set; }
    public int CabinetID { get; set; }
    public string Description { get; set; }
    public int RetentionID { get; set; }
    public int SecurityID { get; set; }
    /// <summary>Tabs the template files into (first = preferred).</summary>
    public List<int> TabIDs { get; set; } = [];
    /// <summary>The file types the template is for; the first is its "first listed" one.</summary>
    public List<TemplateFormatRecord> Formats { get; set; } = [];
    /// <summary>A file under Seed/files a new document starts from; none = an empty file.</summary>
    public string File { get; set; }
    public List<SegmentRecord> Segments { get; set; } = [];
}

public class TemplateFormatRecord
{
    public int ManagerID { get; set; }
    public int ExtensionID { get; set; }
}

public class SegmentRecord
{
    public int SegmentID { get; set; }
    public string Name { get; set; }
    public string Sample { get; set; }
    public string RegularExpression { get; set; }
    public bool IsRequired { get; set; }
    /// <summary>0 free text, 1 pick only, 2 pick or type.</summary>
    public int ListType { get; set; }
    /// <summary>What the server fills in: "today" (yyyy-MM-dd), "folder" (the folder's name), "user", "tab" or a fixed text.</summary>
    public string PrePopulate { get; set; }
    /// <summary>The pick list.</summary>
    public List<string> List { get; set; } = [];
}

public partial class ServerState
{
    public List<DocumentRecord> Documents { get; set; } = [];
    public List<TabRecord> Tabs { get; set; } = [];
    public List<DocumentClassRecord> DocumentClasses { get; set; } = [];
    public List<RetentionRecord> Retention { get; set; } = [];
    public List<Cabinet.Portable.Models.ManagerModel> Managers { get; set; } = [];
    public List<ExtensionRecord> Extensions { get; set; } = [];
    public List<TemplateRecord> Templates { get; set; } = [];
    /// <summary>Where Seed/files is (template starting files are read from it).</summary>
    public string SeedFilesFolder { get; private set; }

    partial void LoadDocuments(string seedFolder)
    {
        ReadSeed(seedFolder, "documents");
        SeedFilesFolder = Path.Combine(seedFolder, "files");
        foreach (var doc in Documents)
        {
            if (!string.IsNullOrEmpty(doc.File))
                doc.Content = System.IO.File.ReadAllBytes(Path.Combine(SeedFilesFolder, doc.File));
            if (doc.PageCount <= 0)
                doc.PageCount = PageCountOf(doc.Extension, doc.Content);
            if (doc.ModifyDateTime == default)
                doc.ModifyDateTime = doc.CreateDateTime;
            if (doc.OriginalDateTime == default)
                doc.OriginalDateTime = doc.CreateDateTime;
            if (doc.LastAccessedDateTime == default)
                doc.LastAccessedDateTime = doc.ModifyDateTime;
        }
    }

    public DocumentRecord FindDocument(int cabinetID, int documentID) =>
        Documents.FirstOrDefault(d => d.DocumentID == documentID && (cabinetID == 0 || d.CabinetID == cabinetID));

    public static string TrimExtension(string extension) => (extension ?? "").Trim().TrimStart('.').ToLowerInvariant();

    public static bool IsImage(string extension) => TrimExtension(extension) is "png" or "jpg" or "jpeg" or "gif" or "bmp" or "tif" or "tiff";

    public static bool IsTextLike(string extension) => TrimExtension(extension) is "txt" or "csv" or "xml" or "htm" or "html" or "json" or "md" or "log" or "rtf";

    /// <summary>Pages of a file: an image is one page, a PDF counts its page objects, a text file 50 lines a page.</summary>
    public static int PageCountOf(string extension, byte[] content)
    {
        if (IsImage(extension))
            return 1;
        var text = Encoding.Latin1.GetString(content ?? []);
        if (TrimExtension(extension) == "pdf")
            return Math.Max(1, System.Text.RegularExpressions.Regex.Matches(text, @"/Type\s*/Page(?![a-zA-Z])").Count);
        if (IsTextLike(extension))
            return Math.Max(1, (text.Split('\n').Length + 49) / 50);
        return 1;
    }

    /// <summary>The text searched by full-text search: the file itself for text-like files, nothing otherwise.</summary>
    public static string TextOf(DocumentRecord doc) => IsTextLike(doc.Extension) ? Encoding.UTF8.GetString(doc.Content ?? []) : "";

    public void AddDocumentTrace(DocumentRecord doc, string action, string userName, string remarks, string statusName = "")
    {
        doc.Trace.Add(new TraceRecord
        {
            CreateDateTime = DateTime.Now,
            ActionName = action,
            ActionUserName = userName,
            SourceName = userName,
            DestinationName = doc.Title,
            StatusName = statusName,
            Remarks = remarks ?? ""
        });
    }
}
