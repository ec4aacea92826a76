/*
 * Checks the document list (settings, search, paging, refresh, attachments), document information,
 * preview pages and settings, and Open In with its size warning, by driving the app through text
 * commands. ResetSettings runs both before the app starts and after each test, because the
 * settings store and IxbeLio.App's download limit outlive a single test. Until polls with short
 * waits until the expected text appears. Open signs in, opens a cabinet, then a folder. Icon and
 * Rows read the screen text, and HoldingProxy routes the app's calls through itself so that chosen
 * requests can be held.
 */
using System.Text.RegularExpressions;
using Plugin.Settings;

namespace MobileApp.Tests;

/// <summary>J15-J18: the document list, document information, preview, download / open in.</summary>
[Collection("App")]
public class DocumentJobTests : IAsyncLifetime
{
    /// <summary>
    /// A new driver for each test, since xUnit builds a new class instance per test.
    /// </summary>
    readonly AppDriver app = new();

    public Task InitializeAsync()
    {
        // The reset must come before the app starts, so that the app reads the default values at
        // launch even when an earlier run left changes behind.
        ResetSettings();
        return app.InitializeAsync();
    }

    public Task DisposeAsync()
    {
        ResetSettings();
        return app.DisposeAsync();
    }

    /// <summary>The settings these tests change, at their defaults.</summary>
    static void ResetSettings()
    {
        var s = CrossSettings.Current;
        s.AddOrUpdateValue("RECORDS1LastTabID", 0);
        s.AddOrUpdateValue("PageSizeForDocumentList", 50);
        s.AddOrUpdateValue("SortDirectionForDocumentList", 0);
        s.AddOrUpdateValue("MaxSizeForDownloadMessageMb", 5);
        s.AddOrUpdateValue("DocumentPreviewColorMode", "BlackAndWhite");
        s.AddOrUpdateValue("DocumentPreviewSizeMode", "Size1280x1024");
        // This static value is not read back from the settings store by the code shown, so it is
        // reset directly as well.
        IxbeLio.App.MaxMBLimitForDownloads = 5;
    }

    /// <summary>Runs a command, then lets time pass until the screen shows what is expected (a loaded machine answers late).</summary>
    string Until(string command, string expect) => Until(command, s => s.Contains(expect));

    /// <summary>
    /// At most 20 extra waits of 250 ms, about 5 s. The last screen is returned even when done
    /// never became true, so the caller's assertion reports what was shown.
    /// </summary>
    string Until(string command, Func<string, bool> done)
    {
        string screen = app.Run(command);
        for (int i = 0; i < 20 && !done(screen); i++)
            screen = app.Run("wait 250");
        return screen;
    }

    /// <summary>Signs in (through url when given) and opens the cabinet; returns its folder list once the folder shows.</summary>
    string OpenCabinet(string cabinet, string folder, string url = null)
    {
        app.Start();
        app.SignIn(url: url);
        Until("screen", cabinet);
        // Waits until the cabinet is listed before tapping it, then until the folder shows in the
        // returned list.
        return Until("tap " + cabinet, folder);
    }

    string Open(string cabinet, string folder, string url = null)
    {
        OpenCabinet(cabinet, folder, url);
        // "Total: " appears in the document list's header, such as "Showing: 4 Tab: All Total: 4",
        // so this waits until the list has loaded.
        return Until("tap \"" + folder + "\"", "Total: ");
    }

    /// <summary>The number of the k-th tappable image (from 1) of a row on the screen.</summary>
    static string Icon(string screen, string row, int k)
    {
        // The search starts after the row's line and does not stop at the next row, so k must not
        // exceed that row's own images. ElementAt throws when fewer images follow. A missing row
        // gives -1, which makes the search start from the top of the screen.
        var lines = screen.Split('\n');
        int at = Array.FindIndex(lines, l => l.Contains("row: " + row));
        var image = lines.Skip(at + 1).Where(l => l.Contains("image(tap)")).ElementAt(k - 1);
        // Example: Icon(screen, "Service contract", 4) takes the fourth "image(tap)" line after
        // that row and returns the digits in its brackets.
        return Regex.Match(image, @"\[(\d+)\]").Groups[1].Value;
    }

    /// <summary>
    /// The dot does not match a line break, so each row yields one trimmed entry in screen order,
    /// for comparing titles and their order.
    /// </summary>
    static List<string> Rows(string screen) => Regex.Matches(screen, @"row: (.+)").Select(m => m.Groups[1].Value.Trim()).ToList();

    [Fact]
    public void DocumentsListWithSettingsSearchPagingRefreshAndAttachments()
    {
        string screen = Open("Clients", "Acme");
        Assert.Contains("Showing: 4 Tab: All Total: 4", screen);
        Until("toolbar Settings", "(10 items)");
        // Typing 0 into page size is refused when leaving the settings page; 2 is then accepted.
        app.Run("type 5 0");
        Assert.Contains("Page size is not valid.", app.Run("tap Back"));
        app.Run("answer Ok");
        app.Run("type 5 2");
        Assert.Contains("(4) All", app.Run("items 3"));
        // Titles sorted descending put Welcome letter and Service contract on the first page of 2.
        // "more" adds the other two, and refresh goes back to 2.
        app.Run("pick 7 Document Title Descending");
        screen = Until("tap Back", "Total: 4");
        Assert.Equal(["Welcome letter", "Service contract"], Rows(screen));
        Assert.Contains("Showing: 2 Tab: All Total: 4", screen);
        screen = Until("more", "Showing: 4");
        Assert.Equal(["Welcome letter", "Service contract", "Invoice 1001", "Account reminder"], Rows(screen));
        Assert.Equal(2, Rows(Until("refresh", "Showing: 2")).Count);
        app.Run("type 5 inv");
        Assert.Equal(["Invoice 1001"], Rows(Until("enter 5", "Total: 1")));
        screen = Until("tap Clear", "Total: 4");
        // The fourth tappable image of the Service contract row opens its attachments, which list
        // only Signed signature page.
        Assert.Equal(["Signed signature page"], Rows(Until("tap " + Icon(screen, "Service contract", 4), "Signed")));
    }

    [Fact]
    public async Task APageThatFailedToLoadIsAskedForAgain()
    {
        CrossSettings.Current.AddOrUpdateValue("PageSizeForDocumentList", 2);
        Open("Clients", "Acme");
        // Logging out the app's token on the server makes the app's next page request fail with an
        // invalid token.
        await new Cabinet.Portable.clsSession().LogoutAsync(app.Server.Url, IxbeLio.App.Token);
        Assert.Contains("[HandleInvalidTokenPage]", app.Run("more"));
        app.Run("type Password alice123");
        Until("tap Login", "[DocumentPage]");
        // After signing in again, "more" must still fetch the page that failed, giving 4 rows with
        // a page size of 2.
        Assert.Equal(4, Rows(Until("more", "Showing: 4")).Count);
    }

    [Fact]
    public void AListReloadedWhileAPageIsLoadingGetsNoRowsOfTheOldRequest()
    {
        // Only requests whose text contains "TabID":0 are held, so the first load of Acme's list
        // stays pending while the Invoices tab loads normally.
        using var proxy = new HoldingProxy(app.Server.Url, request => request.Contains("\"TabID\":0"));
        OpenCabinet("Clients", "Acme", proxy.Url);
        app.Phone.MaxWait = TimeSpan.FromSeconds(2);
        Assert.Contains("tap-area: Loading.", app.Run("tap Acme"));
        app.Phone.MaxWait = TimeSpan.FromSeconds(30);
        Until("toolbar Settings", "(10 items)");
        app.Run("pick 3 Invoices");
        Until("tap Back", "Total: 1");
        // The held response is let through only after the list has been reloaded for Invoices. One
        // second later the list must still show just Invoice 1001, with no rows of the old
        // request.
        proxy.Release();
        Assert.Equal(["Invoice 1001"], Rows(app.Run("wait 1000")));
    }

    [Fact]
    public void ADocumentAddedToAnotherFolderIsNotListed()
    {
        Assert.Equal(2, Rows(Open("Clients", "Baxter")).Count);
        // The event is raised on the app's main thread. Baxter's list must keep its 2 rows.
        app.Phone.OnMainThread(() => { IxbeLio.Common.GlobalEvents.FireDocumentAddedEvent(1, 1, 1); return 0; });
        Assert.Equal(2, Rows(app.Run("wait 500")).Count);
    }

    [Fact]
    public void SortPickerChoicesReachTheServer()
    {
        // A list closed before and an import of several photos cancelled leave the settings' close to this list.
        Open("Clients", "Baxter");
        Until("back", "Acme");
        Until("tap Acme", "Total: 4");
        app.Run("tap New");
        app.Run("answer Import Multiple");
        app.Run("cancel");
        Until("toolbar Settings", "(10 items)");
        // After the steps above, choosing Tabname Descending must reach the server without an
        // exception on the screen, and give the order the assertion lists.
        app.Run("pick 7 Tabname Descending");
        string screen = Until("back", "Total: 4");
        Assert.DoesNotContain("exception:", screen);
        Assert.Equal(["Invoice 1001", "Welcome letter", "Account reminder", "Service contract"], Rows(screen));
    }

    [Fact]
    public void DocumentInformationRowsAndTrace()
    {
        string screen = Open("Clients", "Acme");
        // The fifth tappable image of the Invoice 1001 row opens document information, and a left
        // swipe moves on to its trace.
        screen = Until("tap " + Icon(screen, "Invoice 1001", 5), "Template Name");
        Assert.Contains("Tab: | Invoices", screen);
        Assert.Contains("Template Name: | Supplier Invoice", screen);
        Assert.Contains("Corrected the total", Until("swipe left", "Corrected"));
    }

    [Fact]
    public void PreviewPagesSwipeAndSettings()
    {
        Open("Projects", "Warehouse Extension");
        Assert.Contains("1 of 1", Until("tap \"Site photo loading bay\"", "1 of 1"));
        // Swiping on a one-page preview stays on 1 of 1. Swiping right on the first of 6 pages
        // stays on page 1, and swiping left goes to page 2.
        Assert.Contains("1 of 1", app.Run("swipe left"));
        Until("back", "Total: 4");
        string screen = Until("tap \"Warehouse plan large format\"", "(html");
        Assert.Contains("1 of 6", screen);
        Assert.Contains("1 of 6", app.Run("swipe right"));
        Assert.Contains("2 of 6", Until("swipe left", "2 of 6"));
        int large = HtmlLength(screen);
        app.Run("toolbar Settings");
        app.Run("pick 3 Grayscale");
        app.Run("pick 5 Smallest");
        // The preview is judged by its HTML length. Grayscale and Smallest must give a shorter
        // page than the one measured before, on the same page 2 of 6, and both choices must still
        // be shown in Settings afterwards.
        screen = Until("tap Back", s => HtmlLength(s) < large);
        Assert.Contains("2 of 6", screen);
        Assert.True(HtmlLength(screen) < large);
        Assert.Matches("Grayscale(.|\n)*Smallest", app.Run("toolbar Settings"));
    }

    /// <summary>
    /// Expects "(html, N characters)" on the screen. Without it the group is empty and int.Parse
    /// throws.
    /// </summary>
    static int HtmlLength(string screen) => int.Parse(Regex.Match(screen, @"\(html, (\d+) characters\)").Groups[1].Value);

    [Fact]
    public void PreviewLoadingOverlayCancels()
    {
        // Only preview requests are held, so the document list loads and the preview's Loading
        // cover stays up until it is tapped, which returns to the document page.
        using var proxy = new HoldingProxy(app.Server.Url, request => request.Contains("Action=getpreview"));
        Open("Projects", "Warehouse", proxy.Url);
        app.Phone.MaxWait = TimeSpan.FromSeconds(2);
        Assert.Contains("tap-area: Loading.", app.Run("tap \"Warehouse plan large format\""));
        app.Phone.MaxWait = TimeSpan.FromSeconds(30);
        Assert.Contains("[DocumentPage]", Until("tap Loading.", "[DocumentPage]"));
    }

    [Fact]
    public void OpenInSavesAndOpensTheFileAndWarnsOverTheLimit()
    {
        string screen = Open("Clients", "Acme");
        screen = app.Run("tap " + Icon(screen, "Welcome letter", 1));
        Assert.Contains("opened in another app: ", Until("answer Open In", "opened in"));
        // Open In saves the file under the device folder's Documents folder, named after the title
        // with its extension.
        Assert.True(File.Exists(Path.Combine(app.Phone.DeviceFolder, "Documents", "Welcome letter.txt")));

        // Adds a document of 1,200,000 bytes to the Acme folder directly on the server; the status
        // check fails the test if the upload is refused.
        using (var http = new HttpClient())
            http.PostAsync(app.Server.Url + "/transfer/FileTransfer.aspx?Action=createdocument&Token=" + IxbeLio.App.Token
                + "&CabinetID=1&FolderID=1&Title=Big%20scan&ManagerID=2&ExtensionID=3&TabID=1&SecurityID=1&TemplateID=0&RetentionID=0&ParentID=0",
                new ByteArrayContent(new byte[1200000])).Result.EnsureSuccessStatusCode();
        Until("toolbar Settings", "(10 items)");
        // Typing 0 into item 11 leaves the entry at 5; typing 1 sets the limit to 1 MB.
        Assert.Contains("entry: \"5\"", app.Run("type 11 0"));
        app.Run("type 11 1");
        screen = Until("tap Back", "Big scan");
        app.Run("tap " + Icon(screen, "Big scan", 1));
        // 1,200,000 bytes is over 1 MB whether a megabyte is read as 1,000,000 or 1,048,576 bytes,
        // so Open In asks first. No saves nothing, and Yes saves all 1,200,000 bytes.
        Assert.Contains("Document is >= 1 MB.", Until("answer Open In", "MB."));
        app.Run("answer No");
        string saved = Path.Combine(app.Phone.DeviceFolder, "Documents", "Big scan.png");
        Assert.False(File.Exists(saved));
        app.Run("tap " + Icon(screen, "Big scan", 1));
        app.Run("answer Open In");
        Assert.Contains("(1200000 bytes)", Until("answer Yes", "bytes)"));
        Assert.Equal(1200000, new FileInfo(saved).Length);
    }
}
