/*
 * Drives the app through text commands and checks the screen text each command returns: the
 * cabinet list, folder lists and their settings, folder information tabs, notes, new and edited
 * folders, and the tablet's side-by-side detail. Each test starts the app in phone or tablet
 * layout, signs in and navigates. Run repeats short waits while a Loading cover is up, and In
 * turns a row's text and an item's text into the number that tap commands take. Settings persist
 * in the shared CrossSettings store, so DisposeAsync writes the keys these tests change back after
 * every test.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Plugin.Settings;

namespace MobileApp.Tests;

[Collection("App")]
public class CabinetFolderJobTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so every test gets its own driver
    /// and app.
    /// </summary>
    readonly AppDriver app = new();

    public Task InitializeAsync() => app.InitializeAsync();

    /// <summary>
    /// The settings are written before the driver is disposed, and they also run when a test has
    /// failed part way, so the next test or run starts from the same repository, sort and page
    /// size.
    /// </summary>
    public Task DisposeAsync()
    {
        // The repository and folder list settings go back to what an unset store gives.
        var store = CrossSettings.Current;
        store.AddOrUpdateValue("RECORDSLastRepID", 1);
        store.AddOrUpdateValue("RECORDS1SortIndexID", 1);
        store.AddOrUpdateValue("RECORDS1ReferenceIndexID", 2);
        store.AddOrUpdateValue("SearchTypeForFolderList", "cmd:like:contains:");
        store.AddOrUpdateValue("PageSizeForFolderList", 50);
        store.AddOrUpdateValue("SortDirectionForFolderList", "Ascending");
        return app.DisposeAsync();
    }

    /// <summary>The number shown for <paramref name="item"/> within the list row that shows <paramref name="row"/>.</summary>
    static string In(string screen, string row, string item)
    {
        // The screen is read line by line: the row's own line is found first, then only the lines
        // up to the next "row:" line are searched, so an item belonging to another row is never
        // returned.
        var lines = screen.Split('\n');
        int i = Array.FindIndex(lines, l => l.Contains("row: " + row));
        // When the row is missing, FindIndex gives -1, i becomes 0, the loop condition i > 0 stops
        // it at once, and the method throws with the whole screen in the message.
        for (i++; i > 0 && i < lines.Length && !lines[i].Contains("row:"); i++)
            if (lines[i].Contains(item))
                return Regex.Match(lines[i], @"\[(\d+)\]").Groups[1].Value;
        // Example: below the line "row: Projects", the first line containing "info.png" and
        // showing "[12]" gives "12". The match must be found before the next row's line; otherwise
        // the method ends here with an exception.
        throw new Xunit.Sdk.XunitException($"no {item} in row {row}:\n{screen}");
    }

    /// <summary>Runs a command and, as a person would, waits while the page's "Loading." cover is up.</summary>
    string Run(string command)
    {
        string screen = app.Run(command);
        // At most 20 waits of 300 ms, about 6 s in all; if the cover is still up after that, the
        // screen is returned as it is and the caller's assertion decides. Tests that need to see
        // the cover call app.Run directly instead.
        for (int i = 0; i < 20 && screen.Contains("tap-area: Loading"); i++)
            screen = app.Run("wait 300");
        return screen;
    }

    /// <summary>
    /// Counts numbered row lines only, each of which holds "] row: ", so other text that merely
    /// contains "row:" is not counted.
    /// </summary>
    static int Rows(string screen) => Regex.Matches(screen, @"\] row: ").Count;

    /// <summary>
    /// The url argument lets a test route the app's calls through a HoldingProxy instead of the
    /// server.
    /// </summary>
    string SignIn(bool tablet = false, string user = "alice", string password = "alice123", string url = null)
    {
        app.Start(tablet);
        app.SignIn(user, password, url: url);
        return Run("screen");
    }

    string OpenClients(string user = "alice", string password = "alice123")
    {
        SignIn(false, user, password);
        return Run("row Clients");
    }

    /// <summary>
    /// The cabinet list must load once at sign-in and once per repository change, and the chosen
    /// repository must still be selected after a fresh start.
    /// </summary>
    [Fact]
    public void CabinetsOfTheChosenRepositoryFilteredWithInformationAndTheRepositoryRemembered()
    {
        // The app's calls for the cabinets of a repository.
        int loads = 0;
        // Sample must return AllData, or the HTTP activities are not recorded and ActivityStopped
        // never fires. Only calls whose full URL is exactly the GetCabinets address are counted;
        // Interlocked is used because the callback can run on other threads.
        using var calls = new ActivityListener
        {
            ShouldListenTo = source => source.Name == "System.Net.Http",
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllData,
            ActivityStopped = call => { if ((call.GetTagItem("url.full") as string) == app.Server.Url + "/api/Cabinet/GetCabinets") Interlocked.Increment(ref loads); }
        };
        ActivitySource.AddActivityListener(calls);
        string screen = SignIn();
        Assert.Contains("row: Projects", screen);
        Assert.Equal(1, loads);
        // Choosing Archive in picker 3 must trigger exactly one more cabinet load, raising the
        // count from 1 to 2, and must replace the Head Office cabinets.
        screen = Run("pick 3 Archive");
        Assert.Contains("row: Invoices 2019", screen);
        Assert.DoesNotContain("row: Clients", screen);
        Assert.Equal(2, loads);

        // Signing in again starts the app anew, so "picker: Archive" shows the repository read
        // back from the settings store. DisposeAsync resets this choice afterwards.
        screen = SignIn();
        Assert.Contains("picker: Archive", screen);
        screen = Run("pick 3 Head Office");
        Run("type \"Name Contains\" PROJ");
        screen = Run("tap search.png");
        // With the Name Contains filter set to PROJ, only the Projects cabinet is left.
        Assert.Equal(1, Rows(screen));
        screen = Run("tap " + In(screen, "Projects", "info.png"));
        Assert.Contains("Cabinet Information", screen);
        Assert.Contains("Name: | Projects", screen);
        Assert.Contains("Repository: | Head Office", screen);
    }

    [Fact]
    public async Task CabinetInformationWithTheServerUnreachableLeavesNoLoadingCover()
    {
        string screen = SignIn();
        // The server goes away (another one starts elsewhere); the call fails at once.
        await app.Server.DisposeAsync();
        await app.Server.InitializeAsync();
        // app.Run is used rather than Run so that a Loading cover left up after the failed call
        // would still be on the returned screen.
        screen = app.Run("tap " + In(screen, "Projects", "info.png"));
        Assert.Contains("[CabinetInformationPage]", screen);
        Assert.DoesNotContain("tap-area: Loading", screen);
    }

    [Fact]
    public void CabinetInformationLoadsAgainAfterALoadWasCancelled()
    {
        bool holding = false;
        // The proxy's predicate returns the holding flag for every request, so whether a request
        // is held follows the flag at that moment.
        using var relay = new HoldingProxy(app.Server.Url, _ => holding);
        string screen = SignIn(true, url: relay.Url);
        holding = true;
        // A 2 s limit makes the command return while the held call keeps the Loading cover up. The
        // limit goes back to 30 s before the cover is tapped.
        app.Phone.MaxWait = TimeSpan.FromSeconds(2);
        Assert.Contains("tap-area: Loading.", app.Run("tap " + In(screen, "Projects", "info.png")));
        app.Phone.MaxWait = TimeSpan.FromSeconds(30);
        // Tapping the cover cancels the load. Clearing holding lets the repeated tap reach the
        // server, and the check is made only on the text after "split view: detail", the tablet's
        // detail pane.
        app.Run("tap Loading.");
        holding = false;
        screen = app.Run("tap " + In(screen, "Projects", "info.png"));
        Assert.Contains("Name: | Projects", screen[screen.IndexOf("split view: detail")..]);
    }

    /// <summary>
    /// Trace with 25 folders in Clients: page size 10 gives 10 rows, then 20 after "more", then 25,
    /// after which "more" is at the end of the list.
    /// </summary>
    [Fact]
    public void FoldersSearchedSortedPagedAndRefreshedWithTheirSettings()
    {
        string screen = OpenClients();
        Assert.Equal(25, Rows(screen));
        Run("type 5 co");
        screen = Run("enter 5");
        Assert.Equal(2, Rows(screen));
        Assert.Contains("row: Falcon Retail", screen);
        Run("tap Clear");

        Run("toolbar Settings");
        Run("pick 3 Account Number");
        Run("pick 5 Region");
        Run("pick 7 Starts With");
        Run("pick 11 Descending");
        Run("type 9 abc");
        // A non-numeric page size is refused when leaving the settings page; the alert must be
        // dismissed with Ok before the corrected value can be typed.
        Assert.Contains("Page size is not valid.", Run("tap Back"));
        Run("answer Ok");
        Run("type 9 10");
        screen = Run("tap Back");
        Assert.Contains("placeholder \"Folder Index Starts With\"", screen);
        Assert.Equal(10, Rows(screen));
        // With Descending chosen, the first row, item 7, shows 1088 | South.
        Assert.Contains("[7] row: 1088 | South", screen);

        Assert.Equal(20, Rows(Run("more")));
        // The person scrolls on at once: the end of the list is reached again while the last
        // page is still settling.
        app.Phone.Settle = TimeSpan.FromMilliseconds(400);
        // Raw app.Run calls, with a shorter Settle, send the next "more" without Run's waiting.
        // The third "more" is sent at the end of the list.
        Assert.Equal(25, Rows(app.Run("more")));
        app.Run("more");
        app.Phone.Settle = TimeSpan.FromMilliseconds(600);
        // With a 3 s limit, the "screen" command must not report "still busy". The limit is then
        // put back before the test goes on.
        app.Phone.MaxWait = TimeSpan.FromSeconds(3);
        Assert.DoesNotContain("still busy", app.Run("screen"));
        app.Phone.MaxWait = TimeSpan.FromSeconds(30);
        Run("row 7");
        Run("back");
        // A refresh after opening and leaving a folder drops the extra pages, back to the first 10
        // rows, and leaves no "(refreshing)" marker. The Descending choice is still shown in
        // Settings afterwards.
        screen = Run("refresh");
        Assert.Equal(10, Rows(screen));
        Assert.DoesNotContain("(refreshing)", screen);
        Assert.Contains("picker: Descending", Run("toolbar Settings"));
    }

    [Fact]
    public void FolderInformationTabsShowTheFolderAsked()
    {
        string screen = OpenClients();
        screen = Run("tap " + In(screen, "Acme Corporation", "info.png"));
        Assert.Contains("Client Name: | Acme Corporation", screen);
        // Each left swipe moves to the next information tab: document count, then the notes.
        Assert.Contains("Document Count: | 4", Run("swipe left"));
        Assert.Contains("Credit hold", Run("swipe left"));
        Assert.Contains("Credit limit raised", Run("swipe left"));

        screen = Run("back");
        // Opening a second folder must show only its own data: Baxter & Sons has 2 documents and
        // the note "New contact", and none of Acme's notes.
        screen = Run("tap " + In(screen, "Baxter & Sons", "info.png"));
        Assert.Contains("Client Name: | Baxter & Sons", screen);
        Assert.Contains("Document Count: | 2", Run("swipe left"));
        screen = Run("swipe left");
        Assert.Contains("New contact", screen);
        Assert.DoesNotContain("Credit hold", screen);
        Assert.DoesNotContain("Credit limit raised", Run("swipe left"));
    }

    /// <summary>
    /// On the tablet, a Baxter &amp; Sons page opened from the folder menu must keep showing Baxter
    /// &amp; Sons after Acme Corporation's Folder Info has been opened from Favorites.
    /// </summary>
    [Fact]
    public void AFolderInformationPageLeftOpenKeepsShowingItsOwnFolder()
    {
        string screen = SignIn(true);
        screen = Run("row Clients");
        Run("tap " + In(screen, "Baxter & Sons", "folder"));
        Run("answer Trace");
        Run("toolbar Menu");
        screen = Run("tap Favorites");
        Run("tap " + In(screen, "Acme Corporation", "folder"));
        Assert.Contains("Client Name: | Acme Corporation", Run("answer Folder Info"));
        Run("toolbar Menu");
        Run("tap Cabinets");
        // Right swipes go back through the earlier pages in reverse order: Baxter's notes, its
        // document count, then its name.
        screen = Run("swipe right");
        Assert.Contains("New contact", screen);
        Assert.DoesNotContain("Credit hold", screen);
        Assert.Contains("Document Count: | 2", Run("swipe right"));
        Assert.Contains("Client Name: | Baxter & Sons", Run("swipe right"));
    }

    [Fact]
    public void FolderNotesAddedEditedAndDeletedAndABlankSubjectRefused()
    {
        string screen = OpenClients();
        string info = In(screen, "Baxter & Sons", "info.png");
        Run("tap " + info);
        Run("swipe left");
        Run("swipe left");
        Run("tap \"New Note\"");
        Run("type 8 Call back about the invoice.");
        // Item 8 is filled while the subject is still empty, so Save must refuse and show an alert
        // that is dismissed before the subject is typed in item 4.
        Assert.Contains("The subject cannot be blank.", Run("tap Save"));
        Run("answer Ok");
        Run("type 4 Follow up");
        Assert.Contains("Subject: | Follow up |", Run("tap Save"));
        Run("row 7");
        Run("type 5 Follow up done");
        Run("tap Save");
        // After the edit, the note at item 6 is deleted and confirmed with Yes. Reopening the tab
        // must show the edited subject and no "New contact" note.
        Run("row 6");
        Run("tap Delete");
        Run("answer Yes");

        Run("back");
        Run("tap " + info);
        Run("swipe left");
        screen = Run("swipe left");
        Assert.Contains("Subject: | Follow up done |", screen);
        Assert.DoesNotContain("New contact", screen);
    }

    [Fact]
    public void NewFolderWithEveryIndexTypeCheckedSavedAndListed()
    {
        OpenClients();
        Run("tap New");
        // An empty form is refused until at least one index has a value.
        Assert.Contains("at least one index with a value", Run("tap Save"));
        Run("answer Ok");
        Run("type 6 Zenith Partners");
        // 12x is not numeric and 2,500.50 holds a thousands separator. Save reports one bad field
        // at a time, the account number first, so each value is corrected in turn before Folder
        // Created appears.
        Run("type 8 12x");
        Run("type 10 2,500.50");
        Run("type 12 4.25");
        Run("pick 17 West");
        Run("tap 15");
        // The date is answered as 2021-03-04 and shown on the information page as 3/4/2021.
        Run("answer 2021-03-04");
        Run("tap 20");
        Run("row Finance");
        Assert.Contains("'*Account Number' value is not a proper numeric format", Run("tap Save"));
        Run("answer Ok");
        Run("type 8 1099");
        Assert.Contains("'Credit Limit' value is not a proper currency format", Run("tap Save"));
        Run("answer Ok");
        Run("type 10 2500.50");
        // The new folder appears in the list as item 7, showing its account number 1099, and its
        // information page shows every index it was given, with the credit limit formatted as
        // $2,500.50.
        Assert.Contains("Folder Created", Run("tap Save"));
        string screen = Run("answer Ok");
        Assert.Contains("[7] row: Zenith Partners | 1099", screen);

        screen = Run("tap " + In(screen, "Zenith Partners", "info.png"));
        Assert.Contains("Credit Limit: | $2,500.50", screen);
        Assert.Contains("Discount Rate: | 4.25", screen);
        Assert.Contains("Client Since: | 3/4/2021", screen);
        Assert.Contains("Region: | West", screen);
        Assert.Contains("Industry: | Finance", screen);
    }

    [Fact]
    public void EditIsCheckedAgainstTheEditRightsOfTheFolderClass()
    {
        // bob may edit Confidential folders but not create them, and may not touch Management Only.
        string screen = OpenClients("bob", "bob123");
        Run("tap " + In(screen, "Cedar Logistics", "folder"));
        Run("answer Edit");
        Run("type 6 Cedar Logistics Ltd");
        Assert.Contains("Folder updated", Run("tap Save"));
        screen = Run("answer Ok");
        Assert.Contains("row: Cedar Logistics Ltd | 1045", screen);

        Run("tap " + In(screen, "Evergreen Clinic", "folder"));
        // Evergreen Clinic is refused at the Edit choice itself, before any edit page opens.
        Assert.Contains("You do not have edit rights for this folder security class.", Run("answer Edit"));
    }

    [Fact]
    public void TabletShowsCabinetAndFolderInformationBesideTheList()
    {
        string screen = SignIn(true);
        screen = Run("tap " + In(screen, "Projects", "info.png"));
        // Each check looks only at the text after "split view: detail", so it passes only when the
        // information shows in the tablet's detail pane beside the list.
        Assert.Contains("Name: | Projects", screen[screen.IndexOf("split view: detail")..]);
        screen = Run("row Clients");
        screen = Run("tap " + In(screen, "Acme Corporation", "info.png"));
        screen = Run("tap " + In(screen, "Baxter & Sons", "info.png"));
        Assert.Contains("Client Name: | Baxter & Sons", screen[screen.IndexOf("split view: detail")..]);
        screen = Run("swipe left");
        Assert.Contains("Document Count: | 2", screen[screen.IndexOf("split view: detail")..]);
        Run("tap " + In(screen, "Acme Corporation", "folder"));
        screen = Run("answer Open");
        Run("tap " + In(screen, "Invoice 1001", "pdf.png"));
        screen = Run("answer Document Information");
        Assert.Contains("Title: | Invoice 1001", screen[screen.IndexOf("split view: detail")..]);
    }
}
