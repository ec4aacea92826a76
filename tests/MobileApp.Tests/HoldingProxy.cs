/*
 * Relays each loopback connection to the target server and can hold back the server's replies
 * until Release is called once for all connections. Every read from the client is decoded as ASCII
 * and judged by hold on its own. The latest verdict decides whether the following reply chunks
 * wait. Requests themselves always pass through.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MobileApp.Tests;

/// <summary>A relay to the server that does not answer a request `hold` picks until released.</summary>
sealed class HoldingProxy : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port, which Url reads back.
    /// </summary>
    readonly TcpListener listener = new(IPAddress.Loopback, 0);
    readonly TaskCompletionSource released = new();

    public HoldingProxy(string target, Func<string, bool> hold)
    {
        listener.Start();
        var to = new Uri(target);
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                var server = new TcpClient();
                await server.ConnectAsync(to.Host, to.Port);
                var held = new bool[1];
                _ = Pipe(client.GetStream(), server.GetStream(), (b, n) => { held[0] = hold(Encoding.ASCII.GetString(b, 0, n)); return false; });
                _ = Pipe(server.GetStream(), client.GetStream(), (b, n) => held[0]);
            }
        });
    }

    public string Url => "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;

    async Task Pipe(Stream from, Stream to, Func<byte[], int, bool> stop)
    {
        var buffer = new byte[65536];
        int n;
        try
        {
            while ((n = await from.ReadAsync(buffer)) > 0)
            {
                if (stop(buffer, n))
                    await released.Task;
                await to.WriteAsync(buffer.AsMemory(0, n));
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Once completed, every waiting pipe and any later held reply go straight through.
    /// </summary>
    public void Release() => released.TrySetResult();

    public void Dispose() => listener.Stop();
}
