using System.Runtime.CompilerServices;
using PhoneStandIn;

namespace MobileApp.Tests;

/// <summary>Tests that run the app share Xamarin.Forms' static state, so they run one at a time.</summary>
[CollectionDefinition("App", DisableParallelization = true)]
public class AppCollection;

/// <summary>The stand-in server and the app on the phone stand-in, as the program joins them.</summary>
public sealed class AppDriver : IAsyncLifetime
{
    static readonly string Root = Path.Combine(Path.GetTempPath(), "MobileApp.Tests." + Environment.ProcessId);

    /// <summary>Settings (Plugin.Settings keeps them under LocalApplicationData) stay out of the user's own folder.</summary>
    [ModuleInitializer]
    internal static void KeepSettingsApart() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));

    public ServerFixture Server { get; } = new();
    public PhoneHost Phone { get; private set; }

    public Task InitializeAsync() => Server.InitializeAsync();

    public async Task DisposeAsync()
    {
        Phone?.Dispose();
        await Server.DisposeAsync();
    }

    /// <summary>Starts the app on a fresh phone (or tablet) and returns the first screen.</summary>
    public string Start(bool tablet = false)
    {
        Phone?.Dispose();
        Phone = new PhoneHost(Path.Combine(Root, "device" + Guid.NewGuid().ToString("N")));
        Phone.Start(tablet);
        return Phone.Screen();
    }

    public string Run(string command) => Phone.Run(command);

    /// <summary>Fills the sign-in page (the server's address unless another is given) and taps Login; returns the screen after it.</summary>
    public string SignIn(string user = "alice", string password = "alice123", string database = "RECORDS", string url = null)
    {
        Run("type \"Server address\" " + (url ?? Server.Url));
        Run("type Database " + database);
        Run("type Username " + user);
        Run("type Password " + password);
        return Run("tap Login");
    }
}
