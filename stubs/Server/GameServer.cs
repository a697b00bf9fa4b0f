// Stand-in for the game's SmartFoxServer 2X zone and its web host (not the vendor's server, nor the game's
// real one): one plain console program on 127.0.0.1. The game port takes logins into any zone and puts each
// user into the zone's one game room, with its variables, public messages and round clock; the web port
// answers sign-in, registration and the published version. Accounts live in memory.
// Settings: GAME_PORT (9933), WEB_PORT (8080), GAME_VERSION (0.33). Console: set NAME VALUE, buddy FROM TO TEXT.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

public sealed class GameServer : IDisposable
{
    sealed class Client
    {
        public TcpClient Tcp;
        public StreamWriter Out;
        public string Name;
        public Dictionary<string, object> Room; // the variables of the zone's game room
    }

    sealed class Account
    {
        public string password, username, special = "none";
        public int loonies = 0, points = 0, coins = 0;
    }

    readonly object gate = new object();
    readonly TcpListener game;
    readonly HttpListener web = new HttpListener();
    readonly Timer clock;
    readonly string version;
    readonly List<Client> clients = new List<Client>();
    readonly Dictionary<string, Dictionary<string, object>> rooms = new Dictionary<string, Dictionary<string, object>>();
    readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();

    public int GamePort { get; }
    public int WebPort { get; }

    /// <summary>Starts listening; the round clock ticks every tickSeconds.</summary>
    public GameServer(int gamePort, int webPort, string version, double tickSeconds = 1)
    {
        this.version = version;
        game = new TcpListener(IPAddress.Loopback, gamePort);
        game.Start();
        GamePort = ((IPEndPoint)game.LocalEndpoint).Port;
        WebPort = webPort;
        web.Prefixes.Add($"http://127.0.0.1:{webPort}/");
        web.Start();
        clock = new Timer(_ => Tick(), null, TimeSpan.FromSeconds(tickSeconds), TimeSpan.FromSeconds(tickSeconds));
        Task.Run(AcceptPlayers);
        Task.Run(AnswerWeb);
    }

    public static void Main()
    {
        static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;
        using var server = new GameServer(int.Parse(Setting("GAME_PORT", "9933")), int.Parse(Setting("WEB_PORT", "8080")), Setting("GAME_VERSION", "0.33"));
        Console.WriteLine($"Game port {server.GamePort}, web port {server.WebPort}. Commands: set NAME VALUE, buddy FROM TO TEXT");
        string line;
        while ((line = Console.ReadLine()) != null) Console.WriteLine(server.Command(line));
        Thread.Sleep(Timeout.Infinite); // without a console it goes on serving
    }

    /// <summary>The operator's console: set NAME VALUE (a number is an int), buddy FROM TO TEXT.</summary>
    public string Command(string line)
    {
        string[] words = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
        lock (gate)
        {
            if (words.Length >= 3 && words[0] == "set")
            {
                string value = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries)[2];
                foreach (var room in rooms.Values)
                    SetVariables(room, new Dictionary<string, object> { [words[1]] = int.TryParse(value, out int n) ? n : value });
                return $"{words[1]} set in {rooms.Count} room(s)";
            }
            if (words.Length == 4 && words[0] == "buddy")
            {
                var to = clients.FirstOrDefault(c => c.Name == words[2]);
                if (to == null) return $"{words[2]} is not logged in";
                Send(to, new { t = "buddy", from = words[1], text = words[3] });
                return $"sent to {words[2]}";
            }
        }
        return "commands: set NAME VALUE, buddy FROM TO TEXT";
    }

    async Task AcceptPlayers()
    {
        while (true)
        {
            TcpClient tcp;
            try
            {
                tcp = await game.AcceptTcpClientAsync();
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                return;
            }
            _ = Task.Run(() => Serve(new Client { Tcp = tcp, Out = new StreamWriter(tcp.GetStream()) { AutoFlush = true } }));
        }
    }

    async Task Serve(Client client)
    {
        lock (gate) clients.Add(client);
        try
        {
            using var reader = new StreamReader(client.Tcp.GetStream());
            string line;
            while ((line = await reader.ReadLineAsync()) != null)
                lock (gate) Handle(client, JsonDocument.Parse(line).RootElement);
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
        lock (gate)
        {
            clients.Remove(client);
            if (client.Room != null) Broadcast(client.Room, new { t = "exit", user = client.Name });
        }
        client.Tcp.Close();
    }

    void Handle(Client client, JsonElement m)
    {
        switch (m.GetProperty("t").GetString())
        {
            case "login":
                string zone = m.GetProperty("zone").GetString(), name = m.GetProperty("user").GetString();
                rooms.TryGetValue(zone, out var room);
                string error = client.Room != null ? "You are already logged in"
                    : string.IsNullOrWhiteSpace(name) ? "The user name is empty"
                    : clients.Any(c => c.Room != null && c.Room == room && c.Name == name) ? $"The user name {name} is already logged in" : null;
                if (error != null)
                {
                    Send(client, new { t = "loginError", message = error });
                    return;
                }
                // Any zone name gets a room at its first login here, with the clock at 90 and four
                // random letters, whereas SmartFoxServer 2X refuses a login to a zone it does not
                // define.
                if (room == null) rooms[zone] = room = new Dictionary<string, object> { ["TheClock"] = 90, ["rage"] = Letters() };
                Broadcast(room, new { t = "enter", user = name });
                client.Name = name;
                client.Room = room;
                Send(client, new { t = "login", user = name, room = "Game", vars = room });
                SetVariables(room, new Dictionary<string, object> { ["PNTZ_" + name] = 0 });
                break;
            case "setVars" when client.Room != null:
                SetVariables(client.Room, m.GetProperty("vars").EnumerateObject().ToDictionary(v => v.Name, v => Value(v.Value)));
                break;
            case "message" when client.Room != null:
                Broadcast(client.Room, new { t = "message", from = client.Name, text = m.GetProperty("text").GetString() });
                break;
            case "ext" when client.Room != null:
                string cmd = m.GetProperty("cmd").GetString();
                if (cmd == "GetRoomVariables") Send(client, new { t = "vars", vars = client.Room });
                if (cmd == "GetClockTime") Send(client, new { t = "vars", vars = new Dictionary<string, object> { ["TheClock"] = client.Room.GetValueOrDefault("TheClock") } });
                break;
        }
    }

    static object Value(JsonElement v) => v.ValueKind switch
    {
        JsonValueKind.String => v.GetString(),
        JsonValueKind.Number => v.TryGetInt32(out int i) ? i : v.GetDouble(),
        JsonValueKind.True or JsonValueKind.False => v.GetBoolean(),
        _ => null,
    };

    /// <summary>Once a tick, each room's TheClock counts down from 90 to 0, then starts again with four new letters.</summary>
    void Tick()
    {
        lock (gate)
            foreach (var room in rooms.Values)
            {
                int next = room.GetValueOrDefault("TheClock") is int n ? n - 1 : -1;
                SetVariables(room, next >= 0
                    ? new Dictionary<string, object> { ["TheClock"] = next }
                    : new Dictionary<string, object> { ["TheClock"] = 90, ["rage"] = Letters() });
            }
    }

    static string Letters() => new string(Enumerable.Range(0, 4).Select(_ => (char)('A' + Random.Shared.Next(26))).ToArray());

    void SetVariables(Dictionary<string, object> room, Dictionary<string, object> changed)
    {
        foreach (var v in changed)
            if (v.Value == null) room.Remove(v.Key);
            else room[v.Key] = v.Value;
        Broadcast(room, new { t = "vars", vars = changed });
    }

    void Broadcast(Dictionary<string, object> room, object message)
    {
        foreach (var c in clients.Where(c => c.Room == room)) Send(c, message);
    }

    static void Send(Client client, object message)
    {
        try
        {
            client.Out.WriteLine(JsonSerializer.Serialize(message));
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
    }

    async Task AnswerWeb()
    {
        while (web.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await web.GetContextAsync();
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
            {
                return;
            }
            var request = context.Request;
            string body = new StreamReader(request.InputStream).ReadToEnd(), answer;
            lock (gate) answer = Answer(request.HttpMethod + " " + request.Url.AbsolutePath, body);
            context.Response.StatusCode = answer == null ? 404 : 200;
            byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "Not found");
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
    }

    string Answer(string route, string body)
    {
        switch (route)
        {
            case "GET /game/gameversion.txt":
                return version;
            case "POST /auth/register.php":
                var form = JsonSerializer.Deserialize<Dictionary<string, string>>(body);
                string name = form.GetValueOrDefault("username"), password = form.GetValueOrDefault("password");
                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password)) return Refuse("Username and password are required.");
                if (accounts.ContainsKey(name)) return Refuse("Username already taken.");
                accounts[name] = new Account { username = name, password = password };
                return Grant(accounts[name], "Registration successful.");
            case "POST /auth/auth.php":
                var fields = HttpUtility.ParseQueryString(body);
                return accounts.TryGetValue(fields["username"] ?? "", out var account) && account.password == fields["password"]
                    ? Grant(account, "Login successful.")
                    : Refuse("Invalid username or password.");
            default:
                return null;
        }
    }

    static string Refuse(string message) => JsonSerializer.Serialize(new { success = false, message });

    static string Grant(Account a, string message) =>
        JsonSerializer.Serialize(new { success = true, message, a.username, a.loonies, a.points, a.coins, a.special });

    public void Dispose()
    {
        clock.Dispose();
        game.Stop();
        web.Close();
        lock (gate)
            foreach (var c in clients) c.Tcp.Close();
    }
}
