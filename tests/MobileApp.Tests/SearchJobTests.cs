/*
 * Drives the app's search page through AppDriver's text commands and checks the rendered screen
 * text. The tests cover result order, the options panel, item menus, an ended session and the
 * tablet split view. Each test opens search after a fresh start and sign-in, sets the panel's
 * three switches, cabinet filter and limit with Options, then types and enters a term with Search.
 * Screens are plain text in which controls appear as numbered lines such as "[9] switch: on".
 * After and InOrder parse that text, and taps by number depend on the exact layout of the seeded
 * results.
 */
using System.Text.RegularExpressions;

namespace MobileApp.Tests;

/// <summary>
/// Tests in the same xUnit collection never run in parallel, so they cannot share the app at the
/// same time.
/// </summary>
[Collection("App")]
public class SearchJobTests : IAsyncLifetime
{
    readonly AppDriver app = new();

    public Task InitializeAsync() => app.InitializeAsync();
    public Task DisposeAsync() => app.DisposeAsync();

    /// <summary>The screen line of the item printed right after the label (e.g. a switch after "Folder Index:").</summary>
    static (string Number, string Text) After(string screen, string label)
    {
        // Finds the first line holding "label: " plus the label and parses the following line as
        // "[number] text"; for example "[9] switch: on" yields ("9", "switch: on").
        var lines = screen.Split('\n');
        int i = Array.FindIndex(lines, l => l.Contains("label: " + label));
        var m = Regex.Match(lines[i + 1], @"\[(\d+)\] (.*)");
        return (m.Groups[1].Value, m.Groups[2].Value.Trim());
    }

    string OpenSearch()
    {
        app.Start();
        app.SignIn();
        app.Run("toolbar Menu");
        return app.Run("tap Search");
    }

    /// <summary>Opens the options and sets the three switches, the cabinet filter and the limit; returns the screen.</summary>
    string Options(bool folders, bool titles, bool text, string cabinet, string limit)
    {
        string s = app.Run("screen");
        // The panel is opened only when its labels are not yet on screen, so calling Options again
        // with the panel open sends no toolbar tap.
        if (!s.Contains("label: Folder Index:"))
            s = app.Run("toolbar +++");
        // A switch is toggled only when its shown state differs from the wanted one, and s is
        // replaced after each toggle so the next lookup reads the updated screen.
        foreach (var (label, on) in new[] { ("Folder Index:", folders), ("Document Title:", titles), ("Document Text:", text) })
            if (After(s, label).Text != (on ? "switch: on" : "switch: off"))
                s = app.Run("toggle " + After(s, label).Number);
        // The cabinet entry's number is the Document Text switch's number plus one; a switch at
        // [9] puts the filter at [10].
        s = app.Run("type " + (int.Parse(After(s, "Document Text:").Number) + 1) + " " + cabinet); // the cabinet filter follows that switch
        return app.Run("type " + After(s, "Limit Results").Number + " " + limit);
    }

    string Search(string text)
    {
        app.Run("type \"Search Contains\" " + text);
        return app.Run("enter \"Search Contains\"");
    }

    /// <summary>
    /// Each row must be found at a later position than the previous one; a missing row gives -1 and
    /// fails, printing the whole screen.
    /// </summary>
    static void InOrder(string screen, params string[] rows)
    {
        int at = -1;
        foreach (var row in rows)
        {
            int next = screen.IndexOf("row: " + row, StringComparison.Ordinal);
            Assert.True(next > at, row + " out of place in:\n" + screen);
            at = next;
        }
    }

    [Fact]
    public void SearchGroupsFoldersTitlesAndTextOpensAResultAndKeepsItsOptions()
    {
        OpenSearch();
        // With an empty field, entering shows a prompt, which must be answered before the page
        // accepts more input.
        Assert.Contains("Please enter a search value.", app.Run("enter \"Search Contains\""));
        app.Run("answer Ok");
        Options(folders: true, titles: true, text: true, cabinet: "proj", limit: "0");
        string s = Search("warehouse");
        // With all three sources on and the cabinet filter set, the folder row comes first,
        // followed by the document hits in this order.
        InOrder(s, "Warehouse Extension | 2001", "Warehouse floor plan", "Warehouse plan large format", "Kickoff meeting notes");
        Assert.DoesNotContain("Complaint letter", s); // its text matches, but it is in Clients
        s = app.Run("row \"Warehouse floor plan\"");
        Assert.Contains("[DocPreviewPage]", s);
        Assert.Contains("label: Warehouse floor plan", s);
        app.Run("back");
        Assert.Contains("[DocumentPage]", app.Run("row \"Warehouse Extension\""));

        // Signed in again, a new search page shows the options saved at the search (limit 0 became 10).
        app.Run("back");
        app.Run("toolbar Menu");
        app.Run("tap Logout");
        app.SignIn();
        app.Run("toolbar Menu");
        app.Run("tap Search");
        s = app.Run("toolbar +++");
        Assert.Equal("switch: on", After(s, "Document Text:").Text);
        Assert.Equal("entry: \"10\"", After(s, "Limit Results").Text);
    }

    [Fact]
    public void ItemMenusFavoriteCheckOutAndEditAndTheListFollows()
    {
        OpenSearch();
        Options(folders: true, titles: true, text: false, cabinet: "", limit: "50");
        string s = Search("warehouse");
        // Numbers are positions on this result screen: tap 12 opens a menu offering Favorite and
        // Checkout, and tap 7 opens the folder's menu offering Edit; after favoriting, the image
        // at [13] shows it.
        Assert.Contains("[8] image(tap): favorite.png", s); // the folder is a seed favorite of alice
        app.Run("tap 12");
        s = app.Run("answer Favorite");
        Assert.Contains("[13] image(tap): favorite.png", s);

        app.Run("tap 12");
        // After checkout the file is handed to another app, and the menu offers Undo Checkout;
        // once that is answered, the menu offers Checkout again.
        Assert.Contains("opened in another app", app.Run("answer Checkout"));
        Assert.Contains("Undo Checkout", app.Run("tap 12"));
        app.Run("answer Undo Checkout");
        Assert.Contains("(2) Checkout", app.Run("tap 12"));
        app.Run("cancel");

        app.Run("tap 7");
        s = app.Run("answer Edit");
        Assert.Contains("[AddEditFolderPage]", s);
        app.Run("type 6 Warehouse Annex"); // the Project Name entry
        Assert.Contains("Folder updated", app.Run("tap Save"));
        s = app.Run("answer Ok");
        Assert.Contains("row: Warehouse Annex | 2001", s);
    }

    [Fact]
    public async Task ItemMenusRefusedForAnEndedSessionAskToSignInAgainAndLeaveThePageFree()
    {
        OpenSearch();
        Options(folders: true, titles: true, text: false, cabinet: "", limit: "50");
        Search("warehouse");
        // Logging out with the app's own token ends the server session while the app still holds
        // it, so its next menu call is refused.
        await new Cabinet.Portable.clsSession().LogoutAsync(app.Server.Url, IxbeLio.App.Token); // as a server restart ends it
        string s = app.Run("tap 12");
        // The refusal must show the sign-in prompt instead of an exception; after signing in again
        // the same menu works, which shows the page was left usable.
        Assert.DoesNotContain("exception:", s);
        Assert.Contains("Your session has ended", s);
        app.Run("answer Ok");
        app.Run("type Password alice123");
        Assert.DoesNotContain("tap-area", app.Run("tap Login"));
        Assert.Contains("(2) Checkout", app.Run("tap 12"));
        app.Run("cancel");

        // The folder's Favorite after the session ended again.
        await new Cabinet.Portable.clsSession().LogoutAsync(app.Server.Url, IxbeLio.App.Token);
        app.Run("tap 7");
        s = app.Run("answer Favorite");
        Assert.DoesNotContain("exception:", s);
        Assert.Contains("Your session has ended", s);
    }

    [Fact]
    public void OnATabletResultsOpenInTheDetailAndAFolderEmptiesIt()
    {
        // On a tablet the screen text has a "split view: detail" marker, and what follows it is
        // the detail pane.
        app.Start(tablet: true);
        app.SignIn();
        app.Run("toolbar Menu");
        app.Run("tap Search");
        app.Run("type \"Search Contains\" warehouse");
        string s = app.Run("enter \"Search Contains\"");
        s = app.Run("row \"Warehouse floor plan\"");
        Assert.Contains("[DocPreviewPage]", s.Substring(s.IndexOf("split view: detail")));
        s = app.Run("row \"Warehouse Extension\"");
        // Opening the folder shows DocumentPage before the detail marker, and the preview is gone
        // from the whole screen, so the detail was emptied.
        Assert.Contains("[DocumentPage]", s.Substring(0, s.IndexOf("split view: detail")));
        Assert.DoesNotContain("[DocPreviewPage]", s);
    }

    [Fact]
    public void LimitAboveAThousandBecomesFiftyAndAnUnknownCabinetFindsNothing()
    {
        OpenSearch();
        // The limit 5000 is saved as 50, and a cabinet filter matching no cabinet returns no rows;
        // the second search turns folder matching off with limit 1, so exactly one row comes back.
        Options(folders: true, titles: true, text: true, cabinet: "nowhere", limit: "5000");
        string s = Search("warehouse");
        Assert.Contains("(no rows)", s);
        Assert.Equal("entry: \"50\"", After(app.Run("toolbar +++"), "Limit Results").Text);
        Options(folders: false, titles: true, text: false, cabinet: "", limit: "1");
        s = Search("invoice");
        Assert.Contains("row: Invoice 1001", s);
        Assert.Single(Regex.Matches(s, "row: "));
    }
}
