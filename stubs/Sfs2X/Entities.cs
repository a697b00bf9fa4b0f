// Replacement for the SmartFoxServer 2X C# client API (not the vendor's library): rooms, users, room
// variables and the requests that the game's scripts send, each with only the members they call.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
    public class User
    {
        public string Name { get; }
        public User(string name) => Name = name;
    }

    public class Buddy
    {
        public string Name { get; }
        public Buddy(string name) => Name = name;
    }

    public class Room
    {
        readonly Dictionary<string, RoomVariable> variables = new Dictionary<string, RoomVariable>();

        public string Name { get; }
        public Room(string name) => Name = name;

        public RoomVariable GetVariable(string name) => variables.GetValueOrDefault(name);
        public bool ContainsVariable(string name) => variables.ContainsKey(name);
        public List<RoomVariable> GetVariables() => variables.Values.ToList();

        /// <summary>Sets the variables the server sent (a null value removes one) and returns their names.</summary>
        internal List<string> Apply(JsonElement vars)
        {
            var names = new List<string>();
            foreach (var v in vars.EnumerateObject())
            {
                names.Add(v.Name);
                object value = v.Value.ValueKind switch
                {
                    JsonValueKind.String => v.Value.GetString(),
                    JsonValueKind.Number => v.Value.TryGetInt32(out int i) ? i : v.Value.GetDouble(),
                    JsonValueKind.True or JsonValueKind.False => v.Value.GetBoolean(),
                    _ => null,
                };
                if (value == null) variables.Remove(v.Name);
                else variables[v.Name] = new SFSRoomVariable(v.Name, value);
            }
            return names;
        }
    }
}

namespace Sfs2X.Entities.Data
{
    public class SFSObject { }
}

namespace Sfs2X.Entities.Variables
{
    public class RoomVariable
    {
        public string Name { get; }
        public object Value { get; }
        /// <summary>
        /// These flags are never sent to the server here, so they change nothing; in the library,
        /// private and persistent room variables are sent along and enforced by the server.
        /// </summary>
        public bool IsPersistent { get; set; }
        public bool IsPrivate { get; set; }

        public RoomVariable(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public bool IsNull() => Value == null;
        public string GetStringValue() => Value?.ToString();
        public int GetIntValue() => System.Convert.ToInt32(Value);
    }

    public class SFSRoomVariable : RoomVariable
    {
        public SFSRoomVariable(string name, object value) : base(name, value) { }
    }
}

namespace Sfs2X.Requests
{
    public abstract class BaseRequest
    {
        /// <summary>What goes to the server, as one JSON line.</summary>
        internal abstract object Message(string zone);
    }

    public class LoginRequest : BaseRequest
    {
        readonly string userName;
        public LoginRequest(string userName) => this.userName = userName;
        internal override object Message(string zone) => new { t = "login", zone, user = userName };
    }

    public class SetRoomVariablesRequest : BaseRequest
    {
        readonly Dictionary<string, object> vars = new Dictionary<string, object>();

        /// <summary>
        /// The room argument is ignored here, and the server sets the variables in the sender's one
        /// room; the library sends them to the given room, or to the last joined one when it is
        /// null.
        /// </summary>
        public SetRoomVariablesRequest(List<RoomVariable> roomVariables, Room room = null)
        {
            foreach (var v in roomVariables) vars[v.Name] = v.Value;
        }

        internal override object Message(string zone) => new { t = "setVars", vars };
    }

    public class ExtensionRequest : BaseRequest
    {
        readonly string extCmd;
        /// <summary>
        /// The parameters and room are ignored here, so only the command name reaches the server,
        /// while the library sends the SFSObject's data along.
        /// </summary>
        public ExtensionRequest(string extCmd, SFSObject parameters, Room room = null) => this.extCmd = extCmd;
        internal override object Message(string zone) => new { t = "ext", cmd = extCmd };
    }

    public class PublicMessageRequest : BaseRequest
    {
        readonly string message;
        public PublicMessageRequest(string message) => this.message = message;
        internal override object Message(string zone) => new { t = "message", text = message };
    }
}
