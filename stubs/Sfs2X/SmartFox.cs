// Replacement for the SmartFoxServer 2X C# client API (not the vendor's library): only the members that
// the game's scripts call. It talks JSON lines over TCP to the stand-in server in stubs/Server; what
// arrives is queued, and applied and dispatched only in ProcessEvents, on the caller's thread.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X
{
    public class SmartFox
    {
        readonly Dictionary<string, List<EventListenerDelegate>> listeners = new Dictionary<string, List<EventListenerDelegate>>();
        readonly ConcurrentQueue<JsonElement> inbox = new ConcurrentQueue<JsonElement>();
        StreamWriter writer;
        ConfigData config;

        public bool IsConnected { get; private set; }
        public bool IsConnecting { get; private set; }
        public Room LastJoinedRoom { get; private set; }
        public User MySelf { get; private set; }

        public void Connect(ConfigData cfg)
        {
            config = cfg;
            IsConnecting = true;
            Task.Run(() => Receive(cfg.Host, cfg.Port));
        }

        async Task Receive(string host, int port)
        {
            var tcp = new TcpClient();
            try
            {
                await tcp.ConnectAsync(host, port);
            }
            catch (SocketException)
            {
                Arrive(new { t = "connection", success = false });
                return;
            }
            writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
            Arrive(new { t = "connection", success = true });
            try
            {
                using var reader = new StreamReader(tcp.GetStream());
                string line;
                while ((line = await reader.ReadLineAsync()) != null) inbox.Enqueue(JsonDocument.Parse(line).RootElement);
            }
            catch (IOException) { }
            Arrive(new { t = "lost" });
        }

        void Arrive(object message) => inbox.Enqueue(JsonSerializer.SerializeToElement(message));

        public void Send(BaseRequest request)
        {
            if (writer == null) return;
            try
            {
                lock (writer) writer.WriteLine(JsonSerializer.Serialize(request.Message(config.Zone)));
            }
            catch (IOException) { } // the reader reports the lost connection
        }

        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
            if (!listeners.TryGetValue(eventType, out var list)) listeners[eventType] = list = new List<EventListenerDelegate>();
            if (!list.Contains(listener)) list.Add(listener);
        }

        public void RemoveEventListener(string eventType, EventListenerDelegate listener)
        {
            if (listeners.TryGetValue(eventType, out var list)) list.Remove(listener);
        }

        /// <summary>Applies what arrived since the last call and dispatches its events to the listeners.</summary>
        public void ProcessEvents()
        {
            while (inbox.TryDequeue(out var m))
            {
                var p = new Dictionary<string, object>();
                string type;
                switch (Text(m, "t"))
                {
                    case "connection":
                        IsConnecting = false;
                        IsConnected = m.GetProperty("success").GetBoolean();
                        p["success"] = IsConnected;
                        type = SFSEvent.CONNECTION;
                        break;
                    case "lost":
                        IsConnected = false;
                        writer = null;
                        // Every lost connection gives the reason unknown here, while the
                        // SmartFoxServer 2X client names causes such as idle, kick, ban or manual.
                        p["reason"] = ClientDisconnectionReason.UNKNOWN;
                        type = SFSEvent.CONNECTION_LOST;
                        break;
                    case "login":
                        p["user"] = MySelf = new User(Text(m, "user"));
                        // LastJoinedRoom is set along with the LOGIN event and no ROOM_JOIN event
                        // follows, whereas the SmartFoxServer 2X client sets it only when a room
                        // is joined and raises ROOM_JOIN for that.
                        LastJoinedRoom = new Room(Text(m, "room"));
                        LastJoinedRoom.Apply(m.GetProperty("vars"));
                        type = SFSEvent.LOGIN;
                        break;
                    case "loginError":
                        // Only errorMessage is given here, while the library's LOGIN_ERROR event
                        // also carries an errorCode.
                        p["errorMessage"] = Text(m, "message");
                        type = SFSEvent.LOGIN_ERROR;
                        break;
                    case "vars":
                        p["changedVars"] = LastJoinedRoom.Apply(m.GetProperty("vars"));
                        p["room"] = LastJoinedRoom;
                        type = SFSEvent.ROOM_VARIABLES_UPDATE;
                        break;
                    case "message":
                        p["sender"] = new User(Text(m, "from"));
                        p["message"] = Text(m, "text");
                        p["room"] = LastJoinedRoom;
                        type = SFSEvent.PUBLIC_MESSAGE;
                        break;
                    case "enter":
                    case "exit":
                        p["user"] = new User(Text(m, "user"));
                        p["room"] = LastJoinedRoom;
                        type = Text(m, "t") == "enter" ? SFSEvent.USER_ENTER_ROOM : SFSEvent.USER_EXIT_ROOM;
                        break;
                    case "buddy":
                        p["buddy"] = new Buddy(Text(m, "from"));
                        p["message"] = Text(m, "text");
                        // Buddy messages come only from the server console here, so isItMe is
                        // always false, while the library also raises this event for the user's
                        // own sent message, with isItMe true.
                        p["isItMe"] = false;
                        type = SFSBuddyEvent.BUDDY_MESSAGE;
                        break;
                    default:
                        continue;
                }
                var evt = new BaseEvent(type, p);
                if (listeners.TryGetValue(type, out var list))
                    foreach (var listener in list.ToArray()) listener(evt);
            }
        }

        static string Text(JsonElement message, string property) => message.GetProperty(property).GetString();
    }
}

namespace Sfs2X.Util
{
    public class ConfigData
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string Zone { get; set; }
        public bool Debug { get; set; }
    }

    public static class ClientDisconnectionReason
    {
        public const string MANUAL = "manual";
        public const string UNKNOWN = "unknown";
    }
}

namespace Sfs2X.Core
{
    public delegate void EventListenerDelegate(BaseEvent evt);

    public class BaseEvent
    {
        public string Type { get; }
        public Dictionary<string, object> Params { get; }

        public BaseEvent(string type, Dictionary<string, object> parameters)
        {
            Type = type;
            Params = parameters;
        }
    }

    public static class SFSEvent
    {
        public const string CONNECTION = "connection";
        public const string CONNECTION_LOST = "connectionLost";
        public const string LOGIN = "login";
        public const string LOGIN_ERROR = "loginError";
        public const string ROOM_VARIABLES_UPDATE = "roomVariablesUpdate";
        public const string PUBLIC_MESSAGE = "publicMessage";
        public const string USER_ENTER_ROOM = "userEnterRoom";
        public const string USER_EXIT_ROOM = "userExitRoom";
    }

    public static class SFSBuddyEvent
    {
        public const string BUDDY_MESSAGE = "buddyMessage";
        public const string BUDDY_ADD = "buddyAdd";
    }
}
