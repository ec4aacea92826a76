/*
 * End-to-end tests of the mobile app's workflow inbox. They drive the app through text commands
 * sent to AppDriver and read back a text dump of the screen. The tests cover filtering, claiming,
 * holding, approving and rejecting items, claim conflicts, and routing documents and folders to
 * users, groups and rules. Each test signs in through Inbox, then finds rows and buttons by
 * parsing their bracketed element numbers out of the dump. Users sign out and back in to check
 * what another inbox received. The App collection keeps these tests from running in parallel with
 * others in that collection.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace MobileApp.Tests;

[Collection("App")]
public class WorkflowJobTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit builds a new class instance for every test, so each test gets its own driver, started
    /// and disposed by the two lifecycle methods below.
    /// </summary>
    readonly AppDriver app = new();

    public Task InitializeAsync() => app.InitializeAsync();
    public Task DisposeAsync() => app.DisposeAsync();

    string Inbox(string user, string password)
    {
        // A null Phone means the app has not been launched in this test yet. Later calls sign the
        // current user out first, because SignIn must start from the logged-out screen.
        if (app.Phone == null)
            app.Start();
        else
        {
            app.Run("toolbar Menu");
            app.Run("tap Logout");
        }
        app.SignIn(user, password);
        app.Run("toolbar Menu");
        return app.Run("tap Workflow");
    }

    /// <summary>The number of the item icon (menu) of the row titled <paramref name="title"/>, or the row's own number.</summary>
    static string Num(string screen, string title, int offset = 1) =>
        (int.Parse(Regex.Match(screen, @"\[(\d+)\] row: " + Regex.Escape(title)).Groups[1].Value) + offset).ToString();

    string Menu(string title, string choice)
    {
        // Num matches the first row whose text starts with the title, so a prefix such as "Acme
        // Corporation" is enough. For "[7] row: Kickoff…" it taps element 8, the row's item icon,
        // which opens the action sheet answered below.
        app.Run("tap " + Num(app.Run("screen"), title));
        return app.Run("answer " + choice);
    }

    string Note(string text)
    {
        var screen = app.Run("screen");
        // Finds the pen-and-box button that opens the note editor, then types into field 2 and
        // commits it with enter. An empty text still commits, which the reject test relies on.
        app.Run("tap " + Regex.Match(screen, @"\[(\d+)\] button: \(picture EditWithPenAndBox").Groups[1].Value);
        app.Run("type 2 " + text);
        return app.Run("enter 2");
    }

    [Fact]
    public void InboxFiltersClaimsHoldsAndApprovesAnItemToAnotherUser()
    {
        var screen = Inbox("alice", "alice123");
        Assert.Contains("Kickoff meeting notes", screen);
        // Typing into field 3 filters the list live. Clear restores the full list for the steps
        // that follow.
        screen = app.Run("type 3 invoice");
        Assert.Contains("Invoice 1001", screen);
        Assert.DoesNotContain("Kickoff", screen);
        app.Run("tap Clear");

        app.Run("tap " + Num(app.Run("screen"), "Kickoff meeting notes"));
        Assert.Contains("Would you like to claim this item?", app.Run("screen"));
        // Yes claims the item, and the action sheet that follows accepts Hold. Release then
        // returns the item to In-Process.
        app.Run("answer Yes");
        Assert.Contains("Kickoff meeting notes | Status: On Hold", app.Run("answer Hold"));
        Assert.Contains("Kickoff meeting notes | Status: In-Process", Menu("Kickoff meeting notes", "Release"));

        screen = Menu("Kickoff meeting notes", "Approve");
        Assert.Contains("Notes: | Anyone free to proofread the minutes?", screen);
        app.Run("tap \"Pick User/Group\"");
        app.Run("row bob");
        Note("Minutes are fine");
        // Approving with bob picked as recipient takes the item out of alice's inbox.
        Assert.DoesNotContain("Kickoff", app.Run("tap Approve"));

        Inbox("bob", "bob123");
        app.Run("tap " + Num(app.Run("screen"), "Kickoff meeting notes | Status: Available | From: alice"));
        screen = app.Run("answer Approve");
        Assert.Contains("To: | bob | Status: | Available | Action: | Approved | Action User: | alice | Notes: | Minutes are fine", screen);
    }

    [Fact]
    public void RejectNeedsANoteAndRejectAndFileFilesTheItem()
    {
        Inbox("alice", "alice123");
        Menu("Acme Corporation", "Reject");
        app.Run("tap \"Pick User/Group\"");
        app.Run("row carol");
        Note("");
        // A reject without a note is refused with an alert. Ok dismisses the alert and Cancel
        // leaves the dialog without acting.
        Assert.Contains("Note is required on a reject.", app.Run("tap Reject"));
        app.Run("answer Ok");
        app.Run("tap Cancel");

        Menu("Acme Corporation", "5");
        // Reject & File removes the item at once, and the refresh shows the server no longer lists
        // it.
        Assert.DoesNotContain("Acme Corporation", app.Run("tap \"Reject & File\""));
        Assert.DoesNotContain("Acme Corporation", app.Run("refresh"));
    }

    [Fact]
    public async Task AnItemClaimedByAnotherUserIsRefusedAndNotOpened()
    {
        Inbox("alice", "alice123");
        // A separate session claims item 1003 as bob directly on the server, so alice's list on
        // screen is now stale.
        var bob = await new Cabinet.Portable.clsSession().LoginAsync(app.Server.Url, default, "bob", "bob123", "RECORDS", "");
        await new Cabinet.Portable.clsWorkflow().SetFirstTouchAsync(app.Server.Url, bob.Token, default, 1003);

        // Offset 0 taps the row itself rather than its icon. Opening the row meets the claim
        // check, which refuses it and drops the row.
        var screen = app.Run("row " + Num(app.Run("screen"), "Kickoff meeting notes", 0));
        Assert.Contains("This item has already been claimed by user bob.", screen);
        screen = app.Run("answer Ok");
        Assert.Contains("[WorkflowPage]", screen);
        Assert.DoesNotContain("Kickoff", screen);
    }

    [Fact]
    public void ATypedValueOverTheLimitHopsToTheManagersRule()
    {
        Inbox("alice", "alice123");
        app.Run("type 3 invoice");
        var screen = Menu("Invoice 1001", "Approve");
        Assert.Contains("Approved amount", screen);
        // The amount 2500 in field 2 makes the approval route onward instead of finishing.
        app.Run("type 2 2500");
        Assert.Contains("Document routed.", app.Run("tap Approve"));
        app.Run("answer Ok");
        // Routed under a search, it is gone from the whole list too.
        Assert.DoesNotContain("Invoice 1001", app.Run("tap Clear"));
        // Managers (alice alone) now hold it, sent on by alice.
        Assert.Contains("Invoice 1001 | Status: Available | From: alice", app.Run("refresh"));
    }

    [Fact]
    public void RouteADocumentFromItsMenuToAGroupReachesTheirInbox()
    {
        Inbox("alice", "alice123");
        app.Run("toolbar Menu");
        app.Run("tap Cabinets");
        app.Run("row Clients");
        app.Run("row \"Acme Corporation\"");
        Menu("Account reminder", "Route");
        // The Route button stays disabled until a recipient is picked.
        Assert.Contains("disabled", app.Run("tap Route"));
        app.Run("tap \"Pick User/Group\"");
        app.Run("row Accounts");
        Note("Please send the reminder");
        Assert.Contains("Item 'Account reminder' was routed.", app.Run("tap Route"));
        var screen = app.Run("answer Ok");
        // The regex takes the row's line plus the image lines right after it. The workflow icon
        // must be among them.
        Assert.Contains("public_wf.png", Regex.Match(screen, @"row: Account reminder[^\n]*\n(?:[^\n]*image[^\n]*\n)+").Value);

        screen = Inbox("bob", "bob123");
        Assert.Contains("Account reminder | Status: Available | From: alice", screen);
    }

    [Fact]
    public void RouteAFolderByARuleWithAChoiceReachesThePickedUser()
    {
        Inbox("alice", "alice123");
        app.Run("toolbar Menu");
        app.Run("tap Cabinets");
        app.Run("row Clients");
        Menu("Baxter & Sons", "Route");
        app.Run("tap \"Pick Rule\"");
        var screen = app.Run("row \"Review by choice\"");
        Assert.Contains("Pick the reviewer", screen);
        // The rule's prompt shows a picker; its element number is read from the dump so carol can
        // be chosen in it.
        app.Run("pick " + Regex.Match(screen, @"\[(\d+)\] picker").Groups[1].Value + " carol");
        Assert.Contains("Folder was routed.", app.Run("tap Route"));
        app.Run("answer Ok");

        Assert.Contains("Baxter & Sons | Status: Available | From: alice", Inbox("carol", "carol123"));
    }
}
