// Part of the interoperability server stand-in (see Program.cs): the state it serves, loaded from
// its data file and changed by what the clients send.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Selmenex.Stubs.InteropServer
{
    public class UserData
    {
        public string Name { get; set; }
        public string Password { get; set; }
        public List<string> Roles { get; set; } = new List<string>();
        public string EndpointId { get; set; }
    }

    public class EndpointData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Agency { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }

        /// <summary>
        /// A channel (radio resource) that may be moved between incidents.
        /// </summary>
        public bool Controllable { get; set; }
    }

    /// <summary>
    /// An incident; a talkgroup is one too, with its type (MANAGED or ADHOC) and whether it is
    /// online.
    /// </summary>
    public class IncidentData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Agency { get; set; }
        public string Creator { get; set; }
        public bool Talkgroup { get; set; }
        public bool Secure { get; set; }
        public string Type { get; set; }
        public bool Active { get; set; } = true;
        public List<string> Members { get; set; } = new List<string>();
        public List<string> Invited { get; set; } = new List<string>();

        /// <summary>
        /// Its video conduits by name, each with the endpoint that shares it.
        /// </summary>
        public Dictionary<string, string> Conduits { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// The endpoint talking on its radio conduit now, or null.
        /// </summary>
        public string Talker { get; set; }

        /// <summary>
        /// The files shared in it, by identifier.
        /// </summary>
        public Dictionary<string, FileData> Files { get; set; } = new Dictionary<string, FileData>();
    }

    /// <summary>
    /// A shared file: where it lies in the FTP folder of the endpoint that shared it.
    /// </summary>
    public class FileData
    {
        public string Path { get; set; }
        public string Owner { get; set; }
    }

    /// <summary>
    /// An endpoint that blocked another from inviting it.
    /// </summary>
    public class BlockData
    {
        public string Blocker { get; set; }
        public string Blocked { get; set; }
    }

    public class ServerData
    {
        public string Address { get; set; } = "127.0.0.1";
        public int ConnectionServerPort { get; set; }
        public int GatewayPort { get; set; }
        public int TimPort { get; set; }
        public int FtpPort { get; set; }

        /// <summary>
        /// How long the server takes to make a shared file ready for a download, in milliseconds.
        /// </summary>
        public int FilePreparation { get; set; } = 300;
        public bool MailConfigured { get; set; }
        public int KeepAliveWait { get; set; } = 30;
        public int KeepAliveTimeout { get; set; } = 10;
        public List<UserData> Users { get; set; } = new List<UserData>();
        public List<EndpointData> Endpoints { get; set; } = new List<EndpointData>();
        public List<IncidentData> Incidents { get; set; } = new List<IncidentData>();
        public List<BlockData> Blocks { get; set; } = new List<BlockData>();

        public static ServerData Load(string path)
        {
            return JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(path));
        }

        public UserData User(string name)
        {
            return Users.FirstOrDefault(u => u.Name == name);
        }

        public EndpointData Endpoint(string id)
        {
            return Endpoints.FirstOrDefault(e => e.Id == id);
        }

        public IncidentData Incident(string id)
        {
            return Incidents.FirstOrDefault(i => i.Id == id);
        }

        public IncidentData Talkgroup(string name)
        {
            return Incidents.FirstOrDefault(i => i.Talkgroup && i.Name == name);
        }
    }
}
