// Stand-in for the document-management server: its state, kept in memory and loaded at start from the Seed folder.
using Newtonsoft.Json;

namespace CabinetServer;

public class UserRecord
{
    public int UserID { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
    public string CustomerCode { get; set; }
}

public class Session
{
    public string Token { get; set; }
    public UserRecord User { get; set; }
}

/// <summary>Everything the server knows. Each area keeps its part in its own file (partial class);
/// every read and change happens under <see cref="Gate"/>.</summary>
public partial class ServerState
{
    public readonly object Gate = new();
    public readonly Dictionary<string, Session> Sessions = new();

    /// <summary>Reads Seed/{name}.json into this state: each key fills the member of the same name.</summary>
    public void ReadSeed(string folder, string name) => JsonConvert.PopulateObject(File.ReadAllText(Path.Combine(folder, name + ".json")), this);

    public static ServerState Load(string seedFolder)
    {
        var state = new ServerState();
        state.LoadCore(seedFolder);
        state.LoadDocuments(seedFolder);
        state.LoadWorkflow(seedFolder);
        return state;
    }

    partial void LoadCore(string seedFolder);
    partial void LoadDocuments(string seedFolder);
    partial void LoadWorkflow(string seedFolder);

    public Session FindSession(string token) => !string.IsNullOrEmpty(token) && Sessions.TryGetValue(token, out var s) ? s : null;

    public Session StartSession(UserRecord user)
    {
        var session = new Session { Token = Guid.NewGuid().ToString("N"), User = user };
        Sessions[session.Token] = session;
        return session;
    }

    /// <summary>Next free id over <paramref name="ids"/>.</summary>
    public static int NextId(IEnumerable<int> ids) => ids.DefaultIfEmpty(0).Max() + 1;
}
