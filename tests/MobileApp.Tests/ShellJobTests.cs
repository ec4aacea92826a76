/*
 * Covers the app shell through AppDriver: start, sign-in success and failure, remembered password,
 * logout, sign-in again after the server session ends, the menu, Options, About and registration.
 * Settings and LocalSettingsHelper keep their values beyond one test. ResetSettings therefore runs
 * before the driver starts and again after it is disposed, so every test begins with a fresh
 * phone's settings. Assertions look for page markers such as "[LoginPage]" in the screen text, and
 * they read the static App properties for the session the app holds.
 */
using System.Net;
using IxbeLio;
using IxbeLio.Common;
using IxbeLio.Helpers;

namespace MobileApp.Tests;

/// <summary>J1-J8: start, sign in and out, sign in again, the menu, Options, About, registration.</summary>
[Collection("App")]
public class ShellJobTests : IAsyncLifetime
{
    readonly AppDriver app = new();

    public Task InitializeAsync()
    {
        // Runs before the driver starts, so the app reads the reset values at start.
        ResetSettings();
        return app.InitializeAsync();
    }

    public async Task DisposeAsync()
    {
        await app.DisposeAsync();
        // Resetting after the driver is disposed leaves none of this test's changes for the next
        // one, in whatever order the collection runs them.
        ResetSettings();
    }

    /// <summary>The settings these jobs change, back to a fresh phone's, for the next test.</summary>
    static void ResetSettings()
    {
        Settings.RememberPassword = false;
        Settings.Password = "";
        Settings.IsFingerPrintUnlockEnabled = false;
        Settings.FingerPrintUnlockUsername = "";
        Settings.FingerPrintUnlockPassword = "";
        LocalSettingsHelper.SetLoadLastPage(false);
        LocalSettingsHelper.SetInitialPageTypeToShow(IxbeLioPages.Cabinet);
    }

    string Menu(string item)
    {
        app.Run("toolbar Menu");
        return app.Run("tap " + item);
    }

    [Fact]
    public void StartShowsSignInAndAGoodSignInLandsOnCabinets()
    {
        Assert.Contains("[LoginPage]", app.Start());
        string screen = app.SignIn();
        Assert.Contains("[CabinetPage]", screen);
        Assert.Contains("Clients", screen);
        // Signing in fills App's static session fields; comparing them as one tuple reports every
        // value when any of them differs.
        Assert.Equal(("alice", 1, "CUST-0042", "RECORDS", app.Server.Url), (App.CabinetUserName, App.CabinetUserID, App.CustomerCode, App.ConnectTo, App.ServerURL));
        Assert.False(string.IsNullOrEmpty(App.Token));
    }

    [Fact]
    public void AWrongPasswordOrAnUnknownUserShowsTheReasonAndStays()
    {
        app.Start();
        // A wrong password and an unknown user show the same message, and the alert is answered
        // before the next attempt on the same page.
        foreach (var (user, password) in new[] { ("alice", "wrong"), ("nobody", "alice123") })
        {
            string screen = app.SignIn(user, password);
            Assert.Contains("[LoginPage]", screen);
            Assert.Contains("Login failed! Check username", screen);
            app.Run("answer Ok");
        }
    }

    [Fact]
    public void RememberPasswordPrefillsTheNextStartOnlyWhenOn()
    {
        app.Start();
        app.SignIn();
        // With remember off, the first sign-in leaves the next start's password empty; toggle 7
        // then turns remembering on, and the following start prefills the user and a masked
        // password so Login alone succeeds.
        Assert.Contains("(empty, placeholder \"Password\")", app.Start());
        app.Run("type Password alice123");
        app.Run("toggle 7");
        app.Run("tap Login");
        string screen = app.Start();
        Assert.Contains("entry: \"alice\"", screen);
        Assert.Contains("entry(password): ********", screen);
        Assert.Contains("[CabinetPage]", app.Run("tap Login"));
    }

    [Fact]
    public async Task LogoutFromTheMenuEndsTheServerSessionAndShowsSignIn()
    {
        app.Start();
        app.SignIn();
        string token = App.Token;
        Assert.Contains("[LoginPage]", Menu("Logout"));
        using var http = new HttpClient();
        // The old token is sent raw to a server endpoint; Unauthorized shows that logout ended the
        // session on the server, not only in the app.
        var request = new HttpRequestMessage(HttpMethod.Post, app.Server.Url + "/api/Server/GetAllServerSettings") { Content = new StringContent("{}") };
        request.Headers.Add("Token", token);
        Assert.Equal(HttpStatusCode.Unauthorized, (await http.SendAsync(request)).StatusCode);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task AfterTheSessionEndsThePasswordBringsThePersonBack(bool tablet)
    {
        app.Start(tablet);
        app.SignIn();
        Menu("Favorites");
        // The session ends elsewhere; the next call the app makes is refused.
        await new Cabinet.Portable.clsSession().LogoutAsync(app.Server.Url, App.Token);
        // Refresh makes the app call the server again; the refused token leads to the
        // invalid-token page, where a wrong password keeps the person there and the right one
        // returns them to the favorites page they were on.
        Assert.Contains("[HandleInvalidTokenPage]", app.Run("refresh"));
        app.Run("answer Ok");
        app.Run("type Password wrong");
        Assert.Contains("Login failed! Check username", app.Run("tap Login"));
        app.Run("answer Ok");
        app.Run("type Password alice123");
        string screen = app.Run("tap Login");
        Assert.Contains("[MainFavoritesPage]", screen);
        Assert.Contains("Service contract", app.Run("refresh"));
    }

    [Fact]
    public async Task SeveralCallsRefusedAtOnceAskOnceAndLeadBackToThePage()
    {
        app.Start();
        app.SignIn();
        app.Run("row Clients");
        app.Run("row Acme");
        app.Run("tap New");
        app.Run("answer New");
        await new Cabinet.Portable.clsSession().LogoutAsync(app.Server.Url, App.Token);
        // The template's specifications page loads its pickers with calls made side by side.
        Assert.Contains("[HandleInvalidTokenPage]", app.Run("row \"Customer Letter\""));
        app.Run("type Password alice123");
        Assert.Contains("[DocumentPage]", app.Run("tap Login"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TheMenuReachesEverySection(bool tablet)
    {
        app.Start(tablet);
        app.SignIn();
        // Each menu item must land on its page; on a tablet every page shows the detail pane, and
        // on a phone none does.
        foreach (var (item, page) in new[] { ("Search", "SearchPage"), ("Workflow", "WorkflowPage"), ("Checkout", "CheckoutPage"), ("Favorites", "MainFavoritesPage"), ("Tray", "DocumentTrayPage"), ("Cabinets", "CabinetPage") })
        {
            string screen = Menu(item);
            Assert.Contains("[" + page + "]", screen);
            Assert.Equal(tablet, screen.Contains("split view: detail"));
        }
    }

    [Fact]
    public void OptionsStartupPageFingerprintAndLoadLastPageAreSavedAndUsed()
    {
        app.Start();
        app.SignIn();
        Menu("Options");
        // Picking Workflow at [5] sets the startup page, and toggle 7 turns fingerprint sign-in
        // on; logout then offers the fingerprint button, which lands on Workflow.
        app.Run("pick 5 Workflow");
        app.Run("toggle 7");
        app.Run("back");
        Assert.Contains("Login with fingerprint", Menu("Logout"));
        Assert.Contains("[WorkflowPage]", app.Run("tap \"Login with fingerprint\""));
        Menu("Options");
        // Toggle 3 makes the next sign-in open the last page visited, which is Search here,
        // instead of the startup page.
        app.Run("toggle 3");
        app.Run("back");
        Menu("Search");
        Menu("Logout");
        Assert.Contains("[SearchPage]", app.SignIn());
    }

    [Fact]
    public void AboutShowsDeviceVersionsUserAndCustomerCodeAndHandsHelpToTheDevice()
    {
        app.Start();
        app.SignIn();
        string screen = Menu("About");
        foreach (string shown in new[] { "OS Version: ", "Device Model: ", "Mobile Version: 1.0.0", "OpenAPI Version: 5.2.1", "Username: alice", "Customer Code: CUST-0042" })
            Assert.Contains(shown, screen);
        Assert.Contains("opened link: https://", app.Run("tap Help"));
        Assert.Contains("[CabinetPage]", app.Run("back"));
        // About closed before the server's answer came: the late answer is dropped.
        app.Phone.OnMainThread(() => { new IxbeLio.SharedUI.AboutView().Dispose(); return 0; });
        app.Phone.WaitIdle();
        Assert.DoesNotContain("exception", app.Phone.Screen());
    }

    [Fact]
    public void RegistrationOpensFromSignInAndReturnsToTheConnectionFields()
    {
        app.Start();
        Assert.Contains("[RegistrationPage]", app.Run("tap \"Mobile Setup\""));
        Assert.Contains("[LoginPage]", app.Run("tap \"Enter Connection Settings\""));
        var page = app.Phone.VisiblePage;
        // The focus check walks the visible page's descendants on the main thread; Single fails
        // unless exactly one entry has that placeholder.
        Assert.True(app.Phone.OnMainThread(() => ((Xamarin.Forms.IElementController)page).Descendants().OfType<Xamarin.Forms.Entry>().Single(e => e.Placeholder == "Server address").IsFocused));
    }
}
