// Stand-in for the document-management server: its core state (users, the database name, repositories, cabinets
// with their indexes, pick lists and folder classes, folders, folder notes and trace, favorites), kept in memory
// and loaded at start from Seed/core.json.
using Newtonsoft.Json;
using ItemStatus = Cabinet.Portable.Models.Enumerations.Status;

namespace CabinetServer;

public class RepositoryRecord
{
    public int RepositoryID { get; set; }
    public string Name { get; set; }
    /// <summary>Users who may open it; empty = every user.</summary>
    public List<int> UserIDs { get; set; } = [];
}

public class CabinetRecord
{
    public int CabinetID { get; set; }
    public int RepositoryID { get; set; }
    public string Name { get; set; }
    public DateTime CreateDateTime { get; set; }
    public DateTime ModifyDateTime { get; set; }
    /// <summary>No folders can be added to or edited in it.</summary>
    public bool IsReadOnly { get; set; }
    /// <summary>IndexIDs of the name, reference and unique index.</summary>
    public int DefaultIndex { get; set; }
    public int ReferenceIndex { get; set; }
    public int UniqueIndex { get; set; }
    public bool IndexDisplayOverridden { get; set; }
}

/// <summary>One index (folder field) of a cabinet; IndexIDs run 1..n within each cabinet.</summary>
public class IndexRecord
{
    public int IndexID { get; set; }
    public int CabinetID { get; set; }
    public string Name { get; set; }
    /// <summary>1 text, 2 integer, 3 decimal, 4 currency, 5 date.</summary>
    public int TypeID { get; set; }
    /// <summary>0 none, 1 pick only, 2 pick or type.</summary>
    public int ListType { get; set; }
}

/// <summary>A folder security class; it applies in every cabinet that is not read-only.</summary>
public class FolderClassRecord
{
    public int ClassID { get; set; }
    public string Description { get; set; }
    /// <summary>Users who may create folders of this class / edit folders of this class.</summary>
    public List<int> CreateUserIDs { get; set; } = [];
    public List<int> EditUserIDs { get; set; } = [];
}

public class FolderRecord
{
    public int FolderID { get; set; }
    public int CabinetID { get; set; }
    /// <summary>The folder class (FolderClassRecord.ClassID).</summary>
    public int ClassID { get; set; }
    /// <summary>0 none, 3/4 routed privately/publicly, 5 locked (Models.Enumerations.Status).</summary>
    public int StatusID { get; set; }
    public int StatusUserID { get; set; }
    /// <summary>IndexID → value (dates "yyyy-MM-ddTHH:mm:ss", numbers invariant).</summary>
    public Dictionary<int, string> IndexValues { get; set; } = [];
    public int CreateUserID { get; set; }
    public DateTime CreateDateTime { get; set; }
    public int ModifyUserID { get; set; }
    public DateTime ModifyDateTime { get; set; }
    public DateTime LockedDateTime { get; set; }
    public DateTime ContentChanged { get; set; }
}

public class NoteRecord
{
    public int NoteID { get; set; }
    public int CabinetID { get; set; }
    public int FolderID { get; set; }
    public string Description { get; set; }
    public string Note { get; set; }
    public bool IsAlert { get; set; }
    public DateTime CreateDateTime { get; set; }
    public int UserID { get; set; }
}

/// <summary>One trace row of a folder.</summary>
public class FolderTraceRecord : TraceRecord
{
    public int CabinetID { get; set; }
    public int FolderID { get; set; }
}

/// <summary>A user's favorite folder (DocumentID 0) or document.</summary>
public class FavoriteRecord
{
    public int ID { get; set; }
    public int UserID { get; set; }
    public int CabinetID { get; set; }
    public int FolderID { get; set; }
    public int DocumentID { get; set; }
    public string Name { get; set; }
    public string Label { get; set; }
    public string DocumentTitle { get; set; }
    public string Extension { get; set; }
    public string DefaultFolderName { get; set; }
}

public partial class ServerState
{
    public List<UserRecord> Users { get; set; } = [];
    /// <summary>The database a sign-in names as connectTo.</summary>
    public string DatabaseName { get; set; }
    public string ApiVersion { get; set; }
    public string WebVersion { get; set; }
    public List<RepositoryRecord> Repositories { get; set; } = [];
    public List<CabinetRecord> Cabinets { get; set; } = [];
    public List<IndexRecord> Indexes { get; set; } = [];
    public List<Cabinet.Portable.Models.IndexPickListItemModel> PickLists { get; set; } = [];
    public List<FolderClassRecord> FolderClasses { get; set; } = [];
    public List<FolderRecord> Folders { get; set; } = [];
    public List<NoteRecord> Notes { get; set; } = [];
    public List<FolderTraceRecord> FolderTrace { get; set; } = [];
    public List<FavoriteRecord> Favorites { get; set; } = [];

    partial void LoadCore(string seedFolder)
    {
        ReadSeed(seedFolder, "core");
        foreach (var folder in Folders)
        {
            if (folder.ModifyDateTime == default)
                folder.ModifyDateTime = folder.CreateDateTime;
            if (folder.ContentChanged == default)
                folder.ContentChanged = folder.ModifyDateTime;
        }
    }

    public UserRecord FindUser(int userID) => Users.FirstOrDefault(u => u.UserID == userID);

    public string UserNameOf(int userID) => FindUser(userID)?.UserName ?? "";

    public CabinetRecord FindCabinet(int cabinetID) => Cabinets.FirstOrDefault(c => c.CabinetID == cabinetID);

    public FolderRecord FindFolder(int cabinetID, int folderID) =>
        Folders.FirstOrDefault(f => f.FolderID == folderID && (cabinetID == 0 || f.CabinetID == cabinetID));

    /// <summary>The cabinet's indexes in IndexID order.</summary>
    public List<IndexRecord> IndexesOf(int cabinetID) => Indexes.Where(i => i.CabinetID == cabinetID).OrderBy(i => i.IndexID).ToList();

    public static string IndexValue(FolderRecord folder, int indexID) => folder.IndexValues.TryGetValue(indexID, out var v) ? v ?? "" : "";

    /// <summary>The folder's name: the value of its cabinet's default index.</summary>
    public string DefaultFolderName(FolderRecord folder) => IndexValue(folder, FindCabinet(folder.CabinetID)?.DefaultIndex ?? 1);

    public string ReferenceFolderName(FolderRecord folder) => IndexValue(folder, FindCabinet(folder.CabinetID)?.ReferenceIndex ?? 1);

    /// <summary>The user's favorite ID for a folder (documentID 0) or document, 0 when none.</summary>
    public int BookmarkOf(int userID, int cabinetID, int folderID, int documentID) =>
        Favorites.FirstOrDefault(f => f.UserID == userID && f.CabinetID == cabinetID && f.DocumentID == documentID
            && (documentID != 0 || f.FolderID == folderID))?.ID ?? 0;

    /// <summary>Documents filed in the folder (attachments not counted).</summary>
    public int DocumentCountOf(FolderRecord folder) =>
        Documents.Count(d => d.CabinetID == folder.CabinetID && d.FolderID == folder.FolderID && d.ParentID == 0);

    public static string FolderStatusName(int statusID) => (ItemStatus)statusID switch
    {
        ItemStatus.Private => "Routed (private)",
        ItemStatus.Public => "Routed (public)",
        ItemStatus.Locked => "Locked",
        ItemStatus.InProcess => "In process",
        ItemStatus.Complete => "Complete",
        _ => "Available"
    };

    public void AddFolderTrace(FolderRecord folder, string action, string userName, string remarks, string destination = null)
    {
        FolderTrace.Add(new FolderTraceRecord
        {
            CabinetID = folder.CabinetID,
            FolderID = folder.FolderID,
            CreateDateTime = DateTime.Now,
            ActionName = action,
            ActionUserName = userName,
            SourceName = userName,
            DestinationName = destination ?? DefaultFolderName(folder),
            StatusName = FolderStatusName(folder.StatusID),
            Remarks = remarks ?? ""
        });
    }
}
