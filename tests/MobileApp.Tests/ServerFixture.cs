using CabinetServer;
using Microsoft.AspNetCore.Builder;

namespace MobileApp.Tests;

/// <summary>The stand-in server, started in-process on a free loopback port; a fresh one per test class.</summary>
public sealed class ServerFixture : IAsyncLifetime
{
    WebApplication server;

    public string Url { get; private set; }

    public async Task InitializeAsync()
    {
        server = ServerHost.Build(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning"]);
        await server.StartAsync();
        Url = server.Urls.First();
    }

    public async Task DisposeAsync() => await server.DisposeAsync();
}
