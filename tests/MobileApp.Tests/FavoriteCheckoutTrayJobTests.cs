/*
 * Drives the mobile app through AppDriver's text commands and reads each screen dump that comes
 * back. It checks favorites, checkout, check-in and the document tray against both the screen and
 * the server. Run retries commands sent before a screen has drawn. Row cuts a list row out of a
 * dump, and Icon picks the number of one of that row's icons so it can be tapped. OnServer reads a
 * document back through Cabinet.Portable in a separate session of bob's, so the app's own session
 * is left alone.
 */
using System.Text.RegularExpressions;
using Cabinet.Portable;
using Cabinet.Portable.Models.Document;

namespace MobileApp.Tests;

/// <summary>
/// xUnit runs the tests of one collection one at a time, so tests that share the app never drive it
/// at once.
/// </summary>
[Collection("App")]
public class FavoriteCheckoutTrayJobTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit makes a new instance for every test, so each test gets its own driver, which
    /// InitializeAsync and DisposeAsync bracket.
    /// </summary>
    readonly AppDriver app = new();

    public Task InitializeAsync() => app.InitializeAsync();
    public Task DisposeAsync() => app.DisposeAsync();

    /// <summary>Starts the app; this machine may be busy, so the phone waits longer for the app to be quiet.</summary>
    void Start()
    {
        app.Start();
        app.Phone.Settle = TimeSpan.FromSeconds(1);
    }

    /// <summary>A command; one naming what a screen printed too early did not show yet is tried again.</summary>
    string Run(string command)
    {
        string s = app.Run(command);
        // Only output that begins with one of the two phrases is retried, because the pattern has
        // no multiline option. There are at most five retries, each after a half-second pause and
        // a fresh screen dump. The last output is returned even if it still fails.
        for (int i = 0; i < 5 && Regex.IsMatch(s, "^(nothing called|no item)"); i++)
        {
            Thread.Sleep(500);
            app.Run("screen");
            s = app.Run(command);
        }
        return s;
    }

    /// <summary>The lines of a list row and its icons, from the row's text to the next row.</summary>
    static string Row(string screen, string text)
    {
        // Matches the first line of the form [n] row: followed by the escaped text, then every
        // following line indented by four spaces. The text need only begin the row, so Baxter also
        // matches a row named Baxter & Sons.
        var m = Regex.Match(screen, @"\[\d+\] row: " + Regex.Escape(text) + @"[^\n]*\n(    [^\n]*\n)*");
        Assert.True(m.Success, "no row " + text + " in:\n" + screen);
        return m.Value;
    }

    /// <summary>The number of a row's icon showing the picture.</summary>
    static string Icon(string screen, string text, string picture) => Regex.Match(Row(screen, text), @"\[(\d+)\][^\n]*" + Regex.Escape(picture)).Groups[1].Value;

    /// <summary>The document as the server holds it (read in a session of bob's).</summary>
    async Task<(DocumentModel Doc, string Content)> OnServer(int cabinet, int document)
    {
        // Each call logs in afresh, so these reads never depend on the app's session, which some
        // tests end.
        string token = await Bob();
        var doc = await new clsDocument().GetDocumentAsync(app.Server.Url, token, default, cabinet, document);
        // The metadata fetched first is what DownloadDocumentAsync is given; the content is read
        // whole as text.
        using var reader = new StreamReader(await new clsDocument().DownloadDocumentAsync(app.Server.Url, token, default, doc, null));
        return (doc, reader.ReadToEnd());
    }

    async Task<string> Bob() => (await new clsSession().LoginAsync(app.Server.Url, default, "bob", "bob123", "RECORDS", "")).Token;

    string Section(string name)
    {
        // The menu is opened from the toolbar and the section is tapped in it; the dump after the
        // tap is returned.
        Run("toolbar Menu");
        return Run("tap " + name);
    }

    /// <summary>
    /// Returns the screen of the Baxter folder's documents, which the checkout tests start from.
    /// </summary>
    string BaxterDocuments()
    {
        Start();
        app.SignIn();
        Run("tap Clients");
        return Run("row Baxter");
    }

    [Fact]
    public void FavoritesAddedFromFolderAndDocumentMenusAreListedAndOpened()
    {
        Start();
        app.SignIn();
        // Favorites is open already, so it lists the new rows as the app names them, not as the server does.
        Section("Favorites");
        Section("Cabinets");
        Run("tap Clients");
        string s = Run("row Baxter");
        // The pdf.png icon opens the document's menu. Answering Favorite adds the favorite, and
        // the refreshed row then carries favorite.png.
        Run("tap " + Icon(s, "Framework agreement", "pdf.png"));
        Assert.Contains("favorite.png", Row(Run("answer Favorite"), "Framework agreement"));
        s = Run("back");
        // A document's favorite does not mark its folder.
        Assert.DoesNotContain("favorite.png", Row(s, "Baxter"));
        // The folder's own menu comes from its folder icon on the list shown after going back.
        Run("tap " + Icon(s, "Baxter", "folder"));
        Assert.Contains("favorite.png", Row(Run("answer Favorite"), "Baxter"));

        // Favorites rows read name | type. Tapping a document opens its preview, and tapping a
        // folder opens its document list.
        s = Section("Favorites");
        Assert.Contains("Baxter & Sons | Folder", s);
        Assert.Contains("Framework agreement | Document", s);
        Assert.Contains("[DocPreviewPage]", Run("row \"Framework agreement\""));
        Run("back");
        s = Run("row \"Baxter & Sons\"");
        Assert.Contains("[DocumentPage]", s);
        Assert.Contains("Invoice 1002", s);
    }

    [Fact]
    public void RemovingADocumentFavoriteInFavoritesClearsItsMarkerOnAnOpenList()
    {
        Start();
        app.SignIn();
        Run("tap Clients");
        // Service contract starts as a favorite, so its marker is confirmed before the favorite is
        // removed from the Favorites section.
        Assert.Contains("favorite.png", Row(Run("row Acme"), "Service contract"));
        string s = Section("Favorites");
        Run("tap " + Icon(s, "Service contract", "pdf.png"));
        Assert.DoesNotContain("Service contract", Run("answer Remove Favorite"));
        // Returning to Cabinets shows the Acme document list that was opened before the removal,
        // which must have lost the marker.
        Assert.DoesNotContain("favorite.png", Row(Section("Cabinets"), "Service contract"));
        // Back on the folder list, Acme's own favorite is untouched by removing the favorite of
        // one of its documents.
        Assert.Contains("favorite.png", Row(Run("back"), "Acme"));
    }

    [Fact]
    public async Task FavoritesFirstOpenedAfterTheSessionEndedStopRefreshingAndARouteElsewhereLeavesThemBe()
    {
        Start();
        app.SignIn();
        await new clsSession().LogoutAsync(app.Server.Url, IxbeLio.App.Token); // as a server restart ends it
        // Opening Favorites with the ended session brings a notice; Ok leads to the login screen,
        // where the password is typed again.
        Section("Favorites");
        Run("answer Ok");
        Run("type Password alice123");
        // The list loaded for the new session must not be left showing its refreshing state.
        Assert.DoesNotContain("(refreshing)", Run("tap Login"));

        Section("Cabinets");
        string s = Run("tap Clients");
        // Routing the Acme folder to bob afterwards must finish with no exception on the screens
        // shown by the Route tap or its confirmation.
        Run("tap " + Icon(s, "Acme", "folder"));
        Run("answer Route");
        Run("tap \"Pick User/Group\"");
        Run("row bob");
        Assert.DoesNotContain("exception:", Run("tap Route") + Run("answer Ok"));
    }

    [Fact]
    public async Task ADocumentFavoriteMenuRefusedForAnEndedSessionLeavesThePageFree()
    {
        Start();
        app.SignIn();
        string s = Section("Favorites");
        // The session ends after the Favorites list is already shown, so the icon tap is the first
        // call to meet the ended session.
        await new clsSession().LogoutAsync(app.Server.Url, IxbeLio.App.Token);
        Assert.Contains("Your session has ended", Run("tap " + Icon(s, "Service contract", "pdf.png")));
        Run("answer Ok");
        Run("type Password alice123");
        s = Run("tap Login");
        // After login the screen must carry no tap-area, and the same icon must again open the
        // document's menu.
        Assert.DoesNotContain("tap-area", s);
        Assert.Contains("Remove Favorite", Run("tap " + Icon(s, "Service contract", "pdf.png")));
    }

    [Fact]
    public async Task CheckoutIsListedAndTheFileOpenedWithTheAppIsCheckedIn()
    {
        string s = BaxterDocuments();
        Run("tap " + Icon(s, "Framework agreement", "pdf.png"));
        s = Run("answer Checkout");
        // The checked-out copy lands in the phone's Documents folder, named as the title, then CID
        // with cabinet 1, DID with document 8, then the extension.
        string file = Path.Combine(app.Phone.DeviceFolder, "Documents", "Framework agreementCID1DID8.pdf");
        Assert.Contains("opened in another app: " + file, s);
        var (doc, _) = await OnServer(1, 8);
        // The server records status 13 with user 1, the same pair the portable checkout test
        // expects for alice.
        Assert.Equal((13, 1), (doc.StatusID, doc.StatusUserID));
        // s is the screen after the checkout; its icon numbers still open the document's menu,
        // which now offers Undo Checkout.
        Assert.Contains("Undo Checkout", Run("tap " + Icon(s, "Framework agreement", "pdf.png")));
        Run("cancel");
        Assert.Contains("Framework agreement | Checked Out | alice", Section("Checkout"));

        // Writing new content and opening the file with the app checks the document in, and the
        // Checkout section is then left with no rows.
        File.WriteAllText(file, "%PDF-1.4 version two");
        Assert.Contains("Document checked in.", Run("open \"" + file + "\""));
        Assert.Contains("(no rows)", Run("answer Ok"));
        var (after, content) = await OnServer(1, 8);
        // The check-in clears the status to 0 and stores exactly the written text.
        Assert.Equal((0, "%PDF-1.4 version two"), (after.StatusID, content));
    }

    [Fact]
    public async Task UndoInTheCheckoutSectionDropsTheRowAndTheServerCheckout()
    {
        string s = BaxterDocuments();
        Run("tap " + Icon(s, "Framework agreement", "pdf.png"));
        Run("answer Checkout");
        s = Section("Checkout");
        Run("tap " + Icon(s, "Framework agreement", "pdf.png"));
        Run("answer Undo Checkout");
        // Answering No to the confirmation keeps the checkout, so the row stays listed.
        Run("answer No");
        Assert.Contains("Framework agreement | Checked Out", Run("screen"));
        // s is still the Checkout section's screen, so the row's icon number is reused.
        Run("tap " + Icon(s, "Framework agreement", "pdf.png"));
        Run("answer Undo Checkout");
        Assert.Contains("Document checkout was undone.", Run("answer Yes"));
        Assert.Contains("(no rows)", Run("answer Ok"));
        // Status 0 on the server shows that the checkout itself was undone, not only its row.
        Assert.Equal(0, (await OnServer(1, 8)).Doc.StatusID);
    }

    [Fact]
    public async Task CheckingOutADocumentTakenMeanwhileIsRefusedAndLeavesThePageFree()
    {
        string s = BaxterDocuments();
        // bob takes document 8 through the API after the app has listed it, so the app's list
        // still shows it free.
        Assert.True(await new clsCheckout().CheckoutDocumentAsync(app.Server.Url, await Bob(), default, 1, 8, "bob's"));
        Run("tap " + Icon(s, "Framework agreement", "pdf.png"));
        Assert.Contains("Document not checked out for edit.", Run("answer Checkout"));
        // After the refusal, no wait indicator may stay on the page.
        Assert.DoesNotContain("Please Wait", Run("answer Ok"));
        // The status user stays 2, from bob's checkout, untouched by the refused attempt.
        Assert.Equal(2, (await OnServer(1, 8)).Doc.StatusUserID);
    }

    [Fact]
    public async Task ARefusedCheckInOffersTheFileToTheTrayIntact()
    {
        Start();
        app.SignIn();
        // Invoice 1002 is checked out by bob.
        string file = Path.Combine(app.Phone.DeviceFolder, "Invoice 1002CID1DID7.pdf");
        File.WriteAllText(file, "alice's edits");
        Assert.Contains("Do you want to copy the file to the Tray", Run("open \"" + file + "\""));
        Run("answer Yes");
        // The tray copy keeps the edited text, while the server keeps its own content.
        Assert.Equal("alice's edits", File.ReadAllText(Path.Combine(app.Phone.DeviceFolder, "DocumentTray", "Invoice 1002CID1DID7.pdf")));
        Assert.NotEqual("alice's edits", (await OnServer(1, 7)).Content);
        Assert.Contains("Invoice 1002CID1DID7", Section("Tray"));
    }

    [Fact]
    public void ACheckInTheServerFailsSaysWhyAndThePageGoesBack()
    {
        Start();
        app.SignIn();
        string file = Path.Combine(app.Phone.DeviceFolder, "Welcome letterCID1DID1.txt");
        // An empty file is refused with a message; after Ok, Back leads to the cabinet page.
        File.WriteAllText(file, "");
        Assert.Contains("The checked-in file is empty.", Run("open \"" + file + "\""));
        Run("answer Ok");
        Assert.Contains("[CabinetPage]", Run("tap Back"));
    }

    [Fact]
    public void TrayListsDeletesAndImportsItsFiles()
    {
        Start();
        string tray = Path.Combine(app.Phone.DeviceFolder, "DocumentTray");
        // The files are put in the tray before sign-in. The tray lists each by its name without
        // the extension, with an icon chosen from the extension.
        Directory.CreateDirectory(tray);
        File.WriteAllText(Path.Combine(tray, "notes.txt"), "some notes");
        File.WriteAllText(Path.Combine(tray, "scan.pdf"), "%PDF-1.4 scan");
        app.SignIn();
        string s = Section("Tray");
        Assert.Contains("txt.png", Row(s, "notes"));
        Assert.Contains("pdf.png", Row(s, "scan"));
        Run("tap " + Icon(s, "notes", "txt.png"));
        Run("answer Delete");
        // Deleting removes both the row and the file itself.
        Assert.DoesNotContain("notes", Run("answer Ok"));
        Assert.False(File.Exists(Path.Combine(tray, "notes.txt")));

        Run("toolbar Menu");
        Run("tap Cabinets");
        Run("tap Clients");
        Run("row Acme");
        Run("tap New");
        // A new document in Acme can be filled from the tray. Choosing scan opens the template
        // pages, and after filing, the folder's list contains scanned.
        Assert.Contains("[DocumentTrayPage]", Run("answer Import From Tray"));
        s = Run("row scan");
        // The screen is passed as the message, so a failure shows where the app went.
        Assert.True(s.Contains("[TemplateMainPage]"), s);
        Run("row Scanned");
        Run("tap Next");
        Run("type 5 scanned");
        Run("tap Next");
        Assert.Contains("Document Filed", Run("tap File"));
        Assert.Contains("scanned", Run("answer Ok"));
    }
}
