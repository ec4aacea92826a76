/*
 * Checks sign-in, sign-out, folder search, folder add and edit, folder notes and favorites through
 * Cabinet.Portable against the shared test server. SignInAsync logs in to the RECORDS database and
 * fails the test when the token comes back as LoginFailed, which is how a refused login is
 * reported instead of by an exception. FindAsync wraps GetFoldersAsync for cabinet 1, with
 * defaults that fetch everything in one page sorted ascending by index 1. The global using makes
 * Xunit visible in every file of the project.
 */
global using Xunit;
using Cabinet.Portable;
using Cabinet.Portable.Enumerations;
using Cabinet.Portable.Models;

namespace MobileApp.Tests;

/// <summary>Sign-in, folders, notes and favorites through Cabinet.Portable.</summary>
public class PortableSessionFolderTests(ServerFixture fixture) : IClassFixture<ServerFixture>
{
    const string Database = "RECORDS";
    readonly CancellationToken ct = CancellationToken.None;
    string Url => fixture.Url;

    async Task<string> SignInAsync(string user = "alice", string password = "alice123")
    {
        var session = await new clsSession().LoginAsync(Url, ct, user, password, Database, "");
        Assert.NotEqual("LoginFailed", session.Token);
        return session.Token;
    }

    [Fact]
    public async Task SignIn_GivesTokenAndUser_OrTheReasonItFailed()
    {
        var session = new clsSession();
        var ok = await session.LoginAsync(Url, ct, "alice", "alice123", Database, "");
        Assert.NotEqual("LoginFailed", ok.Token);
        Assert.Equal((1, "alice"), (ok.UserID, ok.UserName));
        Assert.False(string.IsNullOrEmpty(ok.CustomerCode));

        // HandleInvalidTokenPage compares Info.ToLower() with these names.
        var wrong = await session.LoginAsync(Url, ct, "alice", "wrong", Database, "");
        // A refused login still returns a session, whose Token is LoginFailed and whose Info names
        // the exception, compared lowercased.
        Assert.Equal(("LoginFailed", "invalidpasswordexception"), (wrong.Token, wrong.Info.ToLower()));
        var unknown = await session.LoginAsync(Url, ct, "nobody", "alice123", Database, "");
        Assert.Equal(("LoginFailed", "invalidusernameexception"), (unknown.Token, unknown.Info.ToLower()));
    }

    [Fact]
    public async Task SignOut_EndsTheToken_NextCallRaisesInvalidTokenEventAndThrows()
    {
        string token = await SignInAsync();
        // A second session of bob's shows that signing out ends only the token given.
        string other = await SignInAsync("bob", "bob123");
        Assert.NotEmpty(await new clsCabinet().GetRepositoriesAsync(Url, token, ct));
        await new clsSession().LogoutAsync(Url, token);

        bool raised = false;
        EventHandler handler = (s, e) => raised = true;
        // The event is static and shared, so the handler is removed again right after the failing
        // call.
        clsCabinetCommon.GlobalEvent.InvalidTokenEvent += handler;
        // The ended token makes the call both raise InvalidTokenEvent and throw.
        await Assert.ThrowsAnyAsync<Exception>(() => new clsCabinet().GetRepositoriesAsync(Url, token, ct));
        clsCabinetCommon.GlobalEvent.InvalidTokenEvent -= handler;
        Assert.True(raised);
        // Only that session ended.
        Assert.NotEmpty(await new clsCabinet().GetRepositoriesAsync(Url, other, ct));
    }

    /// <summary>
    /// A size of 1000 fetches every folder in one page; sort index 1 ascending orders them by the
    /// default index.
    /// </summary>
    Task<List<FolderModel>> FindAsync(string token, string criteria, int page = 1, int size = 1000, int sortIndexID = 1, FolderSortOn on = FolderSortOn.DefaultIndexAscending) =>
        new clsFolder().GetFoldersAsync(Url, token, ct, 1, criteria, page, size, sortIndexID, on);

    [Fact]
    public async Task FolderSearch_PagesAndSortsByTheChosenIndex()
    {
        string token = await SignInAsync();
        const string all = "cmd:like:contains:";
        var everything = await FindAsync(token, all);
        int total = everything.Count;
        Assert.Equal(total, everything[0].TotalFolderCount);
        // IndexList is keyed by index ID; index 1 holds the names, whose order ignores case.
        var names = everything.Select(f => f.IndexList[1]).ToList();
        Assert.Equal(names.OrderBy(n => n, StringComparer.OrdinalIgnoreCase), names);

        // 1-based pages are slices of the whole list; past the end is empty.
        var page2 = await FindAsync(token, all, 2, 10);
        Assert.Equal(everything.Skip(10).Take(10).Select(f => f.FolderID), page2.Select(f => f.FolderID));
        Assert.Equal(total, page2[0].TotalFolderCount);
        // (total + 9) / 10 counts 10-row pages rounding up, so one more page is past the end. For
        // example, 23 folders give 3 pages, and page 4 is empty.
        Assert.Empty(await FindAsync(token, all, (total + 9) / 10 + 1, 10));

        // Descending, and a currency index sorted by value, not as text.
        var down = await FindAsync(token, all, on: FolderSortOn.DefaultIndexDescending);
        // Descending gives exactly the reversed order of folder IDs.
        Assert.Equal(everything.Select(f => f.FolderID).Reverse(), down.Select(f => f.FolderID));
        // Index 3 is parsed as an invariant decimal. Sorted by value, 900 comes before 1200.5,
        // whereas text order would put 1200.5 first.
        var limits = (await FindAsync(token, all, sortIndexID: 3)).Select(f => decimal.Parse(f.IndexList[3], System.Globalization.CultureInfo.InvariantCulture)).ToList();
        Assert.Equal(limits.OrderBy(v => v), limits);

        // contains looks through every index; startswith only at the start of a value.
        Assert.Contains(await FindAsync(token, "cmd:like:contains:retail"), f => f.IndexList[1] == "Falcon Retail");
        var starts = await FindAsync(token, "cmd:like:startswith:retail");
        Assert.NotEmpty(starts);
        // Every startswith hit has some index value that begins with retail, ignoring case.
        Assert.All(starts, f => Assert.Contains(f.IndexList.Values, v => v.StartsWith("retail", StringComparison.OrdinalIgnoreCase)));
    }

    [Fact]
    public async Task AddThenEditFolder_ReadsBackTheNewIndexes()
    {
        string token = await SignInAsync();
        var folders = new clsFolder();
        var add = new FolderCreateEditModel { CabinetID = 1, SecurityID = 1 };
        // Each entry is an index ID, a bar, then the value. Index 2's 5551 is reused later to test
        // uniqueness.
        add.Indexes.AddRange(["1|Zenith Test Ltd", "2|5551", "3|1200.5", "4|0", "5|2024-03-01T00:00:00", "6|North", "7|Shipping"]);
        int id = await folders.AddFolderAsync(Url, token, ct, add);
        Assert.True(id > 0);
        var added = await folders.GetFolderAsync(Url, token, ct, 1, id);
        Assert.Equal(("Zenith Test Ltd", "5551"), (added.IndexList[1], added.IndexList[2]));
        Assert.Equal(1200.5m, decimal.Parse(added.IndexList[3], System.Globalization.CultureInfo.InvariantCulture));

        var edit = new FolderCreateEditModel { CabinetID = 1, FolderID = id, SecurityID = 2 };
        // Only indexes 1 and 6 are sent, yet index 2 keeps 5551.
        edit.Indexes.AddRange(["1|Zenith Renamed Ltd", "6|South"]);
        Assert.True(await folders.EditFolderAsync(Url, token, ct, edit));
        var edited = await folders.GetFolderAsync(Url, token, ct, 1, id);
        // PopulateCabinetInfo runs before DefaultIndex, ReferenceIndex and ClassID are read.
        // ClassID is expected to be 2 after the edit sent SecurityID 2.
        await edited.PopulateCabinetInfo(Url, token, ct, null);
        Assert.Equal(("Zenith Renamed Ltd", "5551", "South", 2), (edited.DefaultIndex, edited.ReferenceIndex, edited.IndexList[6], edited.ClassID));
        Assert.Equal(id, Assert.Single(await FindAsync(token, "cmd:like:contains:Zenith")).FolderID);

        // The unique index stays unique; a refused add adds nothing.
        var duplicate = new FolderCreateEditModel { CabinetID = 1, SecurityID = 1 };
        duplicate.Indexes.AddRange(["1|Copy Ltd", "2|5551"]);
        // The duplicate reuses 5551 for index 2, so the add throws and no folder named Copy Ltd is
        // found.
        await Assert.ThrowsAnyAsync<Exception>(() => folders.AddFolderAsync(Url, token, ct, duplicate));
        Assert.Empty(await FindAsync(token, "cmd:like:contains:Copy Ltd"));
    }

    [Fact]
    public async Task Note_AddUpdateDelete_ShowsInFolderInfo()
    {
        string token = await SignInAsync();
        var notes = new clsNote();
        var note = new NoteModel { CabinetID = 1, FolderID = 3, Description = "Call back", Note = "Ring on Monday", IsAlert = true, CreateDateTime = DateTime.Now, NoteType = NoteType.FolderNote };
        // The returned ID is stored on the model so the update and delete below address the same
        // note.
        note.NoteID = await notes.AddNoteAsync(Url, token, ct, note);
        Assert.True(note.NoteID > 0);
        async Task<List<FolderInfoModel.FolderNoteModel>> NotesAsync() => (await new clsFolder().GetFolderInfoAsync(Url, token, ct, 1, 3)).FolderNotes;
        var stored = Assert.Single(await NotesAsync(), n => n.NoteID == note.NoteID);
        Assert.Equal(("Call back", true), (stored.Description, stored.IsAlert));

        note.Note = "Ring on Tuesday";
        note.IsAlert = false;
        await notes.UpdateNoteAsync(Url, token, ct, note);
        stored = Assert.Single(await NotesAsync(), n => n.NoteID == note.NoteID);
        Assert.Equal(("Ring on Tuesday", false), (stored.Note, stored.IsAlert));

        await notes.DeleteNoteAsync(Url, token, ct, note.NoteID, NoteType.FolderNote);
        Assert.DoesNotContain(await NotesAsync(), n => n.NoteID == note.NoteID);
        // A note without a subject is refused with a message.
        var blank = new NoteModel { CabinetID = 1, FolderID = 3, Description = " ", Note = "x", NoteType = NoteType.FolderNote };
        // A whitespace-only description makes the add throw with a message that is not blank.
        Assert.False(string.IsNullOrWhiteSpace((await Assert.ThrowsAnyAsync<Exception>(() => notes.AddNoteAsync(Url, token, ct, blank))).Message));
    }

    [Fact]
    public async Task Favorite_AddListRemove_SetsAndClearsTheFolderBookmark()
    {
        string token = await SignInAsync();
        var favorites = new clsFavorites();
        var folders = new clsFolder();
        int id = await favorites.AddFavoriteAsync(Url, token, ct, new FavoriteModel { CabinetID = 1, FolderID = 3, UserID = 1, Name = "Cedar Logistics", Label = "Folder", DefaultFolderName = "Cedar Logistics" });
        Assert.True(id > 0);
        var listed = Assert.Single(await favorites.GetFavoritesAsync(Url, token, ct), f => f.ID == id);
        Assert.Equal(3, listed.FolderID);
        // The folder's BookMarkID equals the favorite's ID while the favorite exists, and reads 0
        // once it is removed.
        Assert.Equal(id, (await folders.GetFolderAsync(Url, token, ct, 1, 3)).BookMarkID);

        // Favorites are per user.
        string bob = await SignInAsync("bob", "bob123");
        // bob's list never contains alice's favorite.
        Assert.DoesNotContain(await favorites.GetFavoritesAsync(Url, bob, ct), f => f.ID == id);

        await favorites.RemoveFavoriteAsync(Url, token, ct, id);
        Assert.DoesNotContain(await favorites.GetFavoritesAsync(Url, token, ct), f => f.ID == id);
        Assert.Equal(0, (await folders.GetFolderAsync(Url, token, ct, 1, 3)).BookMarkID);
    }
}
