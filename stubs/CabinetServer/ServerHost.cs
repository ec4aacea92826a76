// Stand-in for the document-management server: the host, the call convention and the token check.
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CabinetServer;

/// <summary>A failure the server answers with its status code and message.</summary>
public class ApiException(int status, string message) : Exception(message)
{
    public int Status { get; } = status;
}

/// <summary>One API call: the caller's session (null for anonymous calls), its JSON arguments and the HTTP context.</summary>
public sealed class Call
{
    public Session Session { get; init; }
    public JObject Args { get; init; }
    public HttpContext Http { get; init; }
    public ServerState State { get; init; }

    public T Arg<T>(string name) => Args.TryGetValue(name, StringComparison.OrdinalIgnoreCase, out var v) && v.Type != JTokenType.Null ? v.ToObject<T>() : default;
    public UserRecord User => Session?.User;
}

public static partial class ServerHost
{
    /// <summary>Builds the server; <paramref name="args"/> as for any ASP.NET Core app (e.g. --urls http://127.0.0.1:0).</summary>
    public static WebApplication Build(string[] args, string seedFolder = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        var app = builder.Build();
        var state = ServerState.Load(seedFolder ?? Path.Combine(AppContext.BaseDirectory, "Seed"));
        app.Use(async (ctx, next) =>
        {
            ctx.Request.EnableBuffering();
            await next();
        });
        MapCore(app, state);
        MapDocuments(app, state);
        MapWorkflow(app, state);
        return app;
    }

    static partial void MapCore(WebApplication app, ServerState state);
    static partial void MapDocuments(WebApplication app, ServerState state);
    static partial void MapWorkflow(WebApplication app, ServerState state);

    /// <summary>Maps POST /api/{area}/{method}: the Token header names the session (401 when unknown, unless anonymous),
    /// the body is one JSON object of arguments, the answer is the handler's result as JSON.</summary>
    public static void Api(this WebApplication app, ServerState state, string area, string method, Func<Call, object> handler, bool anonymous = false)
    {
        app.MapPost($"/api/{area}/{method}", async (HttpContext ctx) =>
        {
            string body;
            using (var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8))
                body = await reader.ReadToEndAsync();
            var args = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
            lock (state.Gate)
            {
                var session = state.FindSession(ctx.Request.Headers["Token"].ToString());
                if (session == null && !anonymous)
                    return Results.Text("The token is not valid or has expired.", statusCode: 401);
                try
                {
                    var result = handler(new Call { Session = session, Args = args, Http = ctx, State = state });
                    return Results.Content(JsonConvert.SerializeObject(result), "application/json");
                }
                catch (ApiException e)
                {
                    return Results.Text(e.Message, statusCode: e.Status);
                }
            }
        });
    }
}
