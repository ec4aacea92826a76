// Stand-in for the document-management server: its core calls (sign-in, server version, repositories, cabinets,
// folders, indexes, folder notes, favorites), answered from ServerState as the app's client library expects.
using System.Globalization;
using Cabinet.Portable;
using Cabinet.Portable.Enumerations;
using Cabinet.Portable.Models;
using Microsoft.AspNetCore.Builder;
using FieldType = Cabinet.Portable.Models.FolderIndexingSupportModel.FieldType;

namespace CabinetServer;

public static partial class ServerHost
{
    static partial void MapCore(WebApplication app, ServerState state)
    {
        // Session / Server
        app.Api(state, "Session", "Login", Login, anonymous: true);
        app.Api(state, "Session", "Logout", call =>
        {
            state.Sessions.Remove(call.Session.Token);
            return true;
        });
        app.Api(state, "Server", "GetServerVersion", call => state.ApiVersion, anonymous: true);
        app.Api(state, "Server", "GetAllServerSettings", call =>
            string.Join("|", state.ApiVersion, state.WebVersion, state.DatabaseName, call.User.CustomerCode));

        // Cabinet
        app.Api(state, "Cabinet", "GetRepositories", call =>
            state.Repositories.Where(r => MayOpen(r, call.User))
                .Select(r => new RepositoryModel { RepositoryID = r.RepositoryID, Name = r.Name }).ToList());
        app.Api(state, "Cabinet", "GetCabinets", call =>
        {
            int repositoryID = call.Arg<int>("RepositoryID");
            return state.Cabinets
                .Where(c => (repositoryID == 0 || c.RepositoryID == repositoryID) && MayOpen(state, c, call.User))
                .OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase)
                .Select(c => ToCabinetModel(state, c)).ToList();
        });
        app.Api(state, "Cabinet", "GetCabinet", call => ToCabinetModel(state, CabinetArg(call)));

        // Folder
        app.Api(state, "Folder", "GetFolders", GetFolders);
        app.Api(state, "Folder", "GetFolder", call => ToFolderModel(state, FolderArg(call), call.User));
        app.Api(state, "Folder", "GetFolderInfo", GetFolderInfo);
        app.Api(state, "Folder", "GetFolderClasses", call =>
        {
            var cabinet = CabinetArg(call);
            bool edit = call.Arg<enumRights>("Right") == enumRights.Update;
            return state.FolderClasses
                .Where(c => !cabinet.IsReadOnly && (edit ? c.EditUserIDs : c.CreateUserIDs).Contains(call.User.UserID))
                .Select(c => new FolderSensitivityModel { ClassID = c.ClassID, Description = c.Description }).ToArray();
        });
        app.Api(state, "Folder", "FolderActionCheck", call => MayEdit(state, FolderArg(call), call.User));
        app.Api(state, "Folder", "AddFolder", AddFolder);
        app.Api(state, "Folder", "EditFolder", EditFolder);

        // Index
        app.Api(state, "Index", "GetIndicies", call =>
            state.IndexesOf(CabinetArg(call).CabinetID).Select(i => new IndiciesModel
            {
                IndexID = i.IndexID,
                CabinetID = i.CabinetID,
                Name = i.Name,
                TypeID = i.TypeID,
                ListType = (FolderIndexModel.ListTypeEnum)i.ListType
            }).ToList());
        app.Api(state, "Index", "GetIndexPickFromList", call =>
        {
            int cabinetID = CabinetArg(call).CabinetID;
            return state.PickLists.Where(p => p.CabinetID == cabinetID).ToList();
        });
        app.Api(state, "Index", "IsIndexDisplayOverridden", call => CabinetArg(call).IndexDisplayOverridden);

        // Note
        app.Api(state, "Note", "AddNote", call =>
        {
            var note = call.Arg<NoteModel>("Note") ?? throw new ApiException(400, "No note was sent.");
            var folder = FindFolderFor(call, note.CabinetID, note.FolderID);
            CheckNote(note);
            var record = new NoteRecord
            {
                NoteID = ServerState.NextId(state.Notes.Select(n => n.NoteID)),
                CabinetID = folder.CabinetID,
                FolderID = folder.FolderID,
                Description = note.Description.Trim(),
                Note = note.Note ?? "",
                IsAlert = note.IsAlert,
                CreateDateTime = note.CreateDateTime == default ? DateTime.Now : note.CreateDateTime,
                UserID = call.User.UserID
            };
            state.Notes.Add(record);
            return record.NoteID;
        });
        app.Api(state, "Note", "UpdateNote", call =>
        {
            var note = call.Arg<NoteModel>("Note") ?? throw new ApiException(400, "No note was sent.");
            var record = NoteFor(call, note.NoteID);
            CheckNote(note);
            record.Description = note.Description.Trim();
            record.Note = note.Note ?? "";
            record.IsAlert = note.IsAlert;
            return true;
        });
        app.Api(state, "Note", "DeleteNote", call =>
        {
            state.Notes.Remove(NoteFor(call, call.Arg<int>("NoteID")));
            return true;
        });

        // Favorites
        app.Api(state, "Favorites", "GetFavorites", call =>
            state.Favorites.Where(f => f.UserID == call.User.UserID).Select(f => ToFavoriteModel(state, f)).ToList());
        app.Api(state, "Favorites", "AddFavorite", AddFavorite);
        app.Api(state, "Favorites", "RemoveFavorite", call =>
        {
            int id = call.Arg<int>("FavoriteID");
            var favorite = state.Favorites.FirstOrDefault(f => f.ID == id && f.UserID == call.User.UserID)
                ?? throw new ApiException(404, $"Favorite {id} does not exist.");
            state.Favorites.Remove(favorite);
            return true;
        });
    }

    // ---- Session ----

    static object Login(Call call)
    {
        var state = call.State;
        string userName = call.Arg<string>("user") ?? "";
        string password = call.Arg<string>("pwd") ?? "";
        string connectTo = call.Arg<string>("connectTo") ?? "";
        SessionModel Failed(string reason) => new SessionModel { Token = "LoginFailed", Info = reason };

        if (!string.Equals(connectTo.Trim(), state.DatabaseName, StringComparison.OrdinalIgnoreCase))
            return Failed($"The database \"{connectTo}\" does not exist on this server.");
        var user = state.Users.FirstOrDefault(u => string.Equals(u.UserName, userName.Trim(), StringComparison.OrdinalIgnoreCase));
        if (user == null)
            return Failed("InvalidUserNameException");
        if (user.Password != password)
            return Failed("InvalidPasswordException");
        var session = state.StartSession(user);
        return new SessionModel { Token = session.Token, Info = "", UserID = user.UserID, UserName = user.UserName, CustomerCode = user.CustomerCode };
    }

    // ---- Cabinets ----

    static bool MayOpen(RepositoryRecord repository, UserRecord user) =>
        repository.UserIDs.Count == 0 || repository.UserIDs.Contains(user.UserID);

    static bool MayOpen(ServerState state, CabinetRecord cabinet, UserRecord user)
    {
        var repository = state.Repositories.FirstOrDefault(r => r.RepositoryID == cabinet.RepositoryID);
        return repository != null && MayOpen(repository, user);
    }

    /// <summary>The cabinet named by the CabinetID argument (404 when unknown or out of the user's reach).</summary>
    static CabinetRecord CabinetArg(Call call) => CabinetFor(call, call.Arg<int>("CabinetID"));

    static CabinetRecord CabinetFor(Call call, int cabinetID)
    {
        var cabinet = call.State.FindCabinet(cabinetID);
        if (cabinet == null || !MayOpen(call.State, cabinet, call.User))
            throw new ApiException(404, $"Cabinet {cabinetID} does not exist.");
        return cabinet;
    }

    static CabinetModel ToCabinetModel(ServerState state, CabinetRecord c) => new CabinetModel
    {
        CabinetID = c.CabinetID,
        Name = c.Name,
        RepositoryID = c.RepositoryID,
        RepositoryName = state.Repositories.FirstOrDefault(r => r.RepositoryID == c.RepositoryID)?.Name ?? "",
        CreateDateTime = c.CreateDateTime,
        ModifyDateTime = c.ModifyDateTime,
        IsReadOnly = c.IsReadOnly,
        DefaultIndex = c.DefaultIndex,
        ReferenceIndex = c.ReferenceIndex,
        UniqueIndex = c.UniqueIndex
    };

    // ---- Folders ----

    static FolderRecord FolderArg(Call call) => FindFolderFor(call, call.Arg<int>("CabinetID"), call.Arg<int>("FolderID"));

    static FolderRecord FindFolderFor(Call call, int cabinetID, int folderID)
    {
        var cabinet = CabinetFor(call, cabinetID);
        return call.State.FindFolder(cabinet.CabinetID, folderID)
            ?? throw new ApiException(404, $"Folder {folderID} does not exist in cabinet {cabinet.Name}.");
    }

    /// <summary>A folder as the client library reads it: Indexes in IndexID order, IndexList keyed by IndexID.</summary>
    public static FolderModel ToFolderModel(ServerState state, FolderRecord f, UserRecord user)
    {
        var indexList = state.IndexesOf(f.CabinetID).ToDictionary(i => i.IndexID, i => ServerState.IndexValue(f, i.IndexID));
        return new FolderModel
        {
            CabinetID = f.CabinetID,
            FolderID = f.FolderID,
            Indexes = indexList.Values.ToArray(),
            IndexList = indexList,
            StatusID = f.StatusID,
            BookMarkID = user == null ? 0 : state.BookmarkOf(user.UserID, f.CabinetID, f.FolderID, 0),
            ClassID = f.ClassID,
            DocumentCount = state.DocumentCountOf(f),
            DefaultFolderName = state.DefaultFolderName(f)
        };
    }

    /// <summary>True when the user may edit the folder: the cabinet takes changes, the user holds the edit right
    /// on the folder's class and nobody else has locked it.</summary>
    static bool MayEdit(ServerState state, FolderRecord folder, UserRecord user)
    {
        var cabinet = state.FindCabinet(folder.CabinetID);
        var folderClass = state.FolderClasses.FirstOrDefault(c => c.ClassID == folder.ClassID);
        return cabinet != null && !cabinet.IsReadOnly
            && folderClass != null && folderClass.EditUserIDs.Contains(user.UserID)
            && !(folder.StatusID == (int)Enumerations.Status.Locked && folder.StatusUserID != user.UserID);
    }

    static object GetFolders(Call call)
    {
        var state = call.State;
        var cabinet = CabinetArg(call);
        string criteria = call.Arg<string>("Criteria") ?? "";
        int page = Math.Max(1, call.Arg<int>("PageNumber"));
        int pageSize = call.Arg<int>("PageSize");
        int sortIndexID = call.Arg<int>("SortIndexID");
        bool descending = call.Arg<FolderSortOn>("SortOn") == FolderSortOn.DefaultIndexDescending;

        // "cmd:like:contains:text" / "cmd:like:startswith:text"; anything else is the text itself, matched as contains.
        bool startsWith = false;
        string text = criteria;
        const string contains = "cmd:like:contains:", starts = "cmd:like:startswith:";
        if (criteria.StartsWith(contains, StringComparison.OrdinalIgnoreCase))
            text = criteria.Substring(contains.Length);
        else if (criteria.StartsWith(starts, StringComparison.OrdinalIgnoreCase))
        {
            text = criteria.Substring(starts.Length);
            startsWith = true;
        }
        text = text.Trim();

        var indexes = state.IndexesOf(cabinet.CabinetID);
        var sortIndex = indexes.FirstOrDefault(i => i.IndexID == sortIndexID)
            ?? indexes.FirstOrDefault(i => i.IndexID == cabinet.DefaultIndex) ?? indexes.FirstOrDefault();
        var hits = state.Folders.Where(f => f.CabinetID == cabinet.CabinetID
            && (text.Length == 0 || indexes.Any(i =>
            {
                string value = ServerState.IndexValue(f, i.IndexID);
                return startsWith ? value.StartsWith(text, StringComparison.OrdinalIgnoreCase) : value.Contains(text, StringComparison.OrdinalIgnoreCase);
            }))).ToList();
        var comparer = Comparer<FolderRecord>.Create((a, b) =>
        {
            int order = sortIndex == null ? 0 : CompareValues(sortIndex.TypeID, ServerState.IndexValue(a, sortIndex.IndexID), ServerState.IndexValue(b, sortIndex.IndexID));
            return order != 0 ? order : a.FolderID.CompareTo(b.FolderID);
        });
        hits.Sort(comparer);
        if (descending)
            hits.Reverse();

        IEnumerable<FolderRecord> rows = hits;
        if (pageSize > 0)
            rows = hits.Skip((page - 1) * pageSize).Take(pageSize);
        else if (page > 1)
            rows = [];
        return rows.Select(f =>
        {
            var model = ToFolderModel(state, f, call.User);
            model.TotalFolderCount = hits.Count;
            model.FolderCount = hits.Count;
            return model;
        }).ToList();
    }

    /// <summary>Orders two index values by the index type: numbers and dates by value (empty first), text ignoring case.</summary>
    static int CompareValues(int typeID, string a, string b)
    {
        if ((FieldType)typeID is FieldType.Numeric or FieldType.Double or FieldType.Amount)
        {
            bool hasA = decimal.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var x);
            bool hasB = decimal.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out var y);
            if (hasA && hasB)
                return x.CompareTo(y);
            if (hasA != hasB)
                return hasA ? 1 : -1;
        }
        else if ((FieldType)typeID == FieldType.Date)
        {
            bool hasA = DateTime.TryParse(a, CultureInfo.InvariantCulture, DateTimeStyles.None, out var x);
            bool hasB = DateTime.TryParse(b, CultureInfo.InvariantCulture, DateTimeStyles.None, out var y);
            if (hasA && hasB)
                return x.CompareTo(y);
            if (hasA != hasB)
                return hasA ? 1 : -1;
        }
        return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
    }

    static object GetFolderInfo(Call call)
    {
        var state = call.State;
        var folder = FolderArg(call);
        var cabinet = state.FindCabinet(folder.CabinetID);
        var folderClass = state.FolderClasses.FirstOrDefault(c => c.ClassID == folder.ClassID);
        bool mayEdit = MayEdit(state, folder, call.User);
        var info = new FolderInfoModel();
        info.FolderIndexes = state.IndexesOf(folder.CabinetID).Select(i => new FolderInfoModel.FolderInfoIndexesModel
        {
            IndexID = i.IndexID,
            IndexName = i.Name,
            IndexValue = ServerState.IndexValue(folder, i.IndexID),
            Type = i.TypeID
        }).ToList();
        info.FolderTrace = state.FolderTrace.Where(t => t.CabinetID == folder.CabinetID && t.FolderID == folder.FolderID)
            .OrderByDescending(t => t.CreateDateTime)
            .Select(t => t.ToModel()).ToList();
        info.FolderNotes = state.Notes.Where(n => n.CabinetID == folder.CabinetID && n.FolderID == folder.FolderID)
            .OrderByDescending(n => n.CreateDateTime)
            .Select(n => new FolderInfoModel.FolderNoteModel
            {
                NoteID = n.NoteID,
                CabinetID = n.CabinetID,
                FolderID = n.FolderID,
                IsAlert = n.IsAlert,
                CreateDateTime = n.CreateDateTime,
                Description = n.Description,
                Note = n.Note,
                NoteType = NoteType.FolderNote
            }).ToList();
        bool locked = folder.StatusID == (int)Enumerations.Status.Locked;
        info.FolderExtraInfo =
        [
            new FolderInfoModel.FolderExtraInfoModel
            {
                RepositoryName = state.Repositories.FirstOrDefault(r => r.RepositoryID == cabinet.RepositoryID)?.Name ?? "",
                CabinetName = cabinet.Name,
                ContentChanged = folder.ContentChanged,
                DocumentCount = state.DocumentCountOf(folder),
                CreatedBy = state.UserNameOf(folder.CreateUserID),
                CreatedOn = folder.CreateDateTime,
                UpdatedBy = state.UserNameOf(folder.ModifyUserID),
                UpdatedOn = folder.ModifyDateTime,
                LockedBy = locked ? state.UserNameOf(folder.StatusUserID) : "",
                LockedOn = locked ? folder.LockedDateTime : default,
                StatusID = folder.StatusID,
                FolderAccess = mayEdit ? "Read / Write" : "Read Only",
                TransferAccess = mayEdit ? "Allowed" : "Not Allowed",
                SecurityName = folderClass?.Description ?? "",
                CurrentStatus = ServerState.FolderStatusName(folder.StatusID),
                StatusUserName = state.UserNameOf(folder.StatusUserID)
            }
        ];
        return info;
    }

    static object AddFolder(Call call)
    {
        var state = call.State;
        var model = call.Arg<FolderCreateEditModel>("Folder") ?? throw new ApiException(400, "No folder was sent.");
        var cabinet = CabinetFor(call, model.CabinetID);
        if (cabinet.IsReadOnly)
            throw new ApiException(403, $"The cabinet {cabinet.Name} is read-only.");
        var folderClass = state.FolderClasses.FirstOrDefault(c => c.ClassID == model.SecurityID);
        if (folderClass == null || !folderClass.CreateUserIDs.Contains(call.User.UserID))
            throw new ApiException(403, "You do not have create rights for this folder security class.");
        var folder = new FolderRecord
        {
            FolderID = ServerState.NextId(state.Folders.Select(f => f.FolderID)),
            CabinetID = cabinet.CabinetID,
            ClassID = folderClass.ClassID,
            CreateUserID = call.User.UserID,
            CreateDateTime = DateTime.Now,
            ModifyUserID = call.User.UserID,
            ModifyDateTime = DateTime.Now,
            ContentChanged = DateTime.Now
        };
        foreach (var index in state.IndexesOf(cabinet.CabinetID))
            folder.IndexValues[index.IndexID] = "";
        ApplyIndexes(state, cabinet, folder, model.Indexes);
        state.Folders.Add(folder);
        state.AddFolderTrace(folder, "Folder created", call.User.UserName, "");
        return folder.FolderID;
    }

    static object EditFolder(Call call)
    {
        var state = call.State;
        var model = call.Arg<FolderCreateEditModel>("Folder") ?? throw new ApiException(400, "No folder was sent.");
        var folder = FindFolderFor(call, model.CabinetID, model.FolderID);
        var cabinet = state.FindCabinet(folder.CabinetID);
        if (!MayEdit(state, folder, call.User))
            throw new ApiException(403, "You do not have edit rights for this folder.");
        if (model.SecurityID != 0 && model.SecurityID != folder.ClassID)
        {
            var newClass = state.FolderClasses.FirstOrDefault(c => c.ClassID == model.SecurityID);
            if (newClass == null || !newClass.EditUserIDs.Contains(call.User.UserID))
                throw new ApiException(403, "You do not have edit rights for the chosen folder security class.");
        }
        // Check on a copy, so a rejected edit changes nothing.
        var changed = new FolderRecord { FolderID = folder.FolderID, CabinetID = folder.CabinetID, IndexValues = new Dictionary<int, string>(folder.IndexValues) };
        ApplyIndexes(state, cabinet, changed, model.Indexes);
        folder.IndexValues = changed.IndexValues;
        if (model.SecurityID != 0)
            folder.ClassID = model.SecurityID;
        folder.ModifyUserID = call.User.UserID;
        folder.ModifyDateTime = DateTime.Now;
        state.AddFolderTrace(folder, "Indexes changed", call.User.UserName, "");
        return true;
    }

    /// <summary>Sets the "IndexID|value" entries on <paramref name="folder"/>, checking each value against its index
    /// type and pick list, that the folder is named and that the unique index stays unique (400/409 otherwise).</summary>
    static void ApplyIndexes(ServerState state, CabinetRecord cabinet, FolderRecord folder, List<string> entries)
    {
        var indexes = state.IndexesOf(cabinet.CabinetID);
        foreach (var entry in entries ?? [])
        {
            int bar = (entry ?? "").IndexOf('|');
            if (bar < 0 || !int.TryParse(entry.Substring(0, bar), out int indexID))
                throw new ApiException(400, $"The index entry \"{entry}\" is not of the form IndexID|value.");
            var index = indexes.FirstOrDefault(i => i.IndexID == indexID)
                ?? throw new ApiException(400, $"The cabinet {cabinet.Name} has no index {indexID}.");
            folder.IndexValues[indexID] = CheckValue(state, index, entry.Substring(bar + 1).Trim());
        }
        if (folder.IndexValues.Values.All(string.IsNullOrWhiteSpace))
            throw new ApiException(400, "Enter at least one index value.");
        var unique = indexes.FirstOrDefault(i => i.IndexID == cabinet.UniqueIndex);
        if (unique != null)
        {
            string value = ServerState.IndexValue(folder, unique.IndexID);
            if (value.Length > 0 && state.Folders.Any(f => f.CabinetID == cabinet.CabinetID && f.FolderID != folder.FolderID
                && string.Equals(ServerState.IndexValue(f, unique.IndexID), value, StringComparison.OrdinalIgnoreCase)))
                throw new ApiException(409, $"A folder with {unique.Name} {value} exists already.");
        }
    }

    static string CheckValue(ServerState state, IndexRecord index, string value)
    {
        if (value.Length > 75)
            throw new ApiException(400, $"{index.Name}: the value is longer than 75 characters.");
        switch ((FieldType)index.TypeID)
        {
            case FieldType.Numeric:
                if (value.Length == 0)
                    return "0";
                if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long whole))
                    throw new ApiException(400, $"{index.Name}: \"{value}\" is not a whole number.");
                return whole.ToString(CultureInfo.InvariantCulture);
            case FieldType.Double:
            case FieldType.Amount:
                if (value.Length == 0)
                    return "0";
                if (!decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal number))
                    throw new ApiException(400, $"{index.Name}: \"{value}\" is not a number.");
                return number.ToString((FieldType)index.TypeID == FieldType.Amount ? "0.00" : "0.##########", CultureInfo.InvariantCulture);
            case FieldType.Date:
                if (value.Length == 0)
                    return "";
                if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                    throw new ApiException(400, $"{index.Name}: \"{value}\" is not a date.");
                return date.ToString("s", CultureInfo.InvariantCulture);
        }
        if ((FolderIndexModel.ListTypeEnum)index.ListType == FolderIndexModel.ListTypeEnum.PickOnly && value.Length > 0)
        {
            var entry = state.PickLists.FirstOrDefault(p => p.CabinetID == index.CabinetID && p.IndexID == index.IndexID
                && string.Equals(p.IndexText, value, StringComparison.OrdinalIgnoreCase))
                ?? throw new ApiException(400, $"{index.Name}: \"{value}\" is not in the pick list.");
            return entry.IndexText;
        }
        return value;
    }

    // ---- Notes ----

    static void CheckNote(NoteModel note)
    {
        if (string.IsNullOrWhiteSpace(note.Description))
            throw new ApiException(400, "A note needs a subject.");
        if (note.Description.Trim().Length > 50)
            throw new ApiException(400, "The subject is longer than 50 characters.");
        if ((note.Note ?? "").Length > 2000)
            throw new ApiException(400, "The note is longer than 2000 characters.");
    }

    static NoteRecord NoteFor(Call call, int noteID)
    {
        var note = call.State.Notes.FirstOrDefault(n => n.NoteID == noteID);
        if (note == null || call.State.FindCabinet(note.CabinetID) is not { } cabinet || !MayOpen(call.State, cabinet, call.User))
            throw new ApiException(404, $"Note {noteID} does not exist.");
        return note;
    }

    // ---- Favorites ----

    static FavoriteModel ToFavoriteModel(ServerState state, FavoriteRecord f)
    {
        var model = new FavoriteModel
        {
            ID = f.ID,
            CabinetID = f.CabinetID,
            FolderID = f.FolderID,
            DocumentID = f.DocumentID,
            UserID = f.UserID,
            Name = f.Name,
            Label = f.Label,
            DocumentTitle = f.DocumentTitle,
            Extension = f.Extension,
            DefaultFolderName = f.DefaultFolderName
        };
        // Names and status as they are now.
        if (f.DocumentID != 0)
        {
            var doc = state.FindDocument(f.CabinetID, f.DocumentID);
            if (doc != null)
            {
                model.FolderID = doc.FolderID;
                model.DocumentTitle = doc.Title;
                model.Extension = doc.Extension;
                model.StatusID = doc.StatusID;
                model.StatusUserID = doc.StatusUserID;
                model.StatusUserName = state.UserNameOf(doc.StatusUserID);
                var docFolder = state.FindFolder(doc.CabinetID, doc.FolderID);
                if (docFolder != null)
                    model.DefaultFolderName = state.DefaultFolderName(docFolder);
            }
        }
        else
        {
            var folder = state.FindFolder(f.CabinetID, f.FolderID);
            if (folder != null)
            {
                model.DefaultFolderName = state.DefaultFolderName(folder);
                model.StatusID = folder.StatusID;
                model.StatusUserID = folder.StatusUserID;
                model.StatusUserName = state.UserNameOf(folder.StatusUserID);
            }
        }
        return model;
    }

    static object AddFavorite(Call call)
    {
        var state = call.State;
        var model = call.Arg<FavoriteModel>("Favorite") ?? throw new ApiException(400, "No favorite was sent.");
        var cabinet = CabinetFor(call, model.CabinetID);
        int folderID = model.FolderID;
        if (model.DocumentID != 0)
        {
            var doc = state.FindDocument(cabinet.CabinetID, model.DocumentID)
                ?? throw new ApiException(404, $"Document {model.DocumentID} does not exist.");
            folderID = doc.FolderID;
        }
        else
            FindFolderFor(call, cabinet.CabinetID, folderID);
        int existing = state.BookmarkOf(call.User.UserID, cabinet.CabinetID, folderID, model.DocumentID);
        if (existing != 0)
            return existing;
        var record = new FavoriteRecord
        {
            ID = ServerState.NextId(state.Favorites.Select(f => f.ID)),
            UserID = call.User.UserID,
            CabinetID = cabinet.CabinetID,
            FolderID = folderID,
            DocumentID = model.DocumentID,
            Name = model.Name,
            Label = string.IsNullOrEmpty(model.Label) ? (model.DocumentID != 0 ? "Document" : "Folder") : model.Label,
            DocumentTitle = model.DocumentTitle,
            Extension = model.Extension,
            DefaultFolderName = model.DefaultFolderName
        };
        state.Favorites.Add(record);
        return record.ID;
    }
}
