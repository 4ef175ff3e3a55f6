// Part of the interoperability server stand-in (see Program.cs): the TIM service, which manages
// talkgroups. Each request is an HTTP PUT of {"COMMAND": ..., "ARG": {...}}, answered with
// {"RES_CODE", "RES_TXT", "RES_PARAM"}; a code below 1000 is a failure. Talkgroup names travel
// URL-encoded; endpoint ids have the form "kind/agency/name".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Selmenex.Stubs.InteropServer
{
    /// <summary>
    /// Answers the TIM requests that HttpStandIn passes to Handle. Each PUT body is parsed, and its
    /// COMMAND is run by Run while the shared ServerData is locked. The result, or a Failure's code
    /// and text, is wrapped in a RES_CODE reply that always goes back with HTTP status 200. Run
    /// reads and changes the talkgroups, endpoints and blocks in that data. SetActive, which
    /// Offline and Online also use, tells the server's Gateway to announce or withdraw a talkgroup
    /// only when its Active flag actually changes.
    /// </summary>
    public class TimService : IDisposable
    {
        public const int OK = 1000, BAD_REQUEST = 400, NOT_FOUND = 404, CONFLICT = 409;

        private readonly InteropServer mServer;
        private readonly HttpStandIn mHttp;

        public TimService(InteropServer server, IPAddress address, int port)
        {
            mServer = server;
            mHttp = new HttpStandIn(address, port, Handle);
        }

        public int Port => mHttp.Port;

        private ServerData Data => mServer.Data;

        private class Failure : Exception
        {
            public readonly int Code;

            public Failure(int code, string message) : base(message) { Code = code; }
        }

        private HttpResponse Handle(HttpRequest request)
        {
            if (request.Method != "PUT") return new HttpResponse(404, "{}");
            JObject answer;
            try
            {
                JObject body = JObject.Parse(request.Body);
                JObject arg = body["ARG"] as JObject ?? new JObject();
                JToken result;
                lock (Data) result = Run((string)body["COMMAND"], arg);
                answer = new JObject(new JProperty("RES_CODE", OK), new JProperty("RES_TXT", "OK"), new JProperty("RES_PARAM", result));
            }
            catch (Failure f)
            {
                answer = new JObject(new JProperty("RES_CODE", f.Code), new JProperty("RES_TXT", f.Message));
            }
            catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is InvalidCastException)
            {
                answer = new JObject(new JProperty("RES_CODE", BAD_REQUEST), new JProperty("RES_TXT", e.Message));
            }
            return new HttpResponse(200, answer.ToString(Newtonsoft.Json.Formatting.None));
        }

        private JToken Run(string command, JObject arg)
        {
            switch (command)
            {
                case "LIST_CTG": return Names(t => t.Creator == Endpoint(arg, "CT").Id);
                case "LIST_ALLTG": return Names(t => true);
                case "LIST_TTG": return Names(t => string.Equals(t.Type, Required(arg, "TP"), StringComparison.OrdinalIgnoreCase));
                case "LIST_EPTG": return Names(t => t.Members.Contains(Endpoint(arg, "ID").Id));
                case "LIST_EP": return new JArray(Data.Endpoints.Select(e => e.Name));
                case "LIST_EPTY": return new JArray(Data.Endpoints.Where(e => string.Equals(e.Type, Required(arg, "TY"), StringComparison.OrdinalIgnoreCase)).Select(e => e.Name));
                case "LIST_MEM": return new JArray(Talkgroup(arg).Members.Select(m => new JObject(new JProperty("EP_ID", m))));
                case "LIST_TGMD":
                    IncidentData talkgroup = Talkgroup(arg);
                    return new JObject(new JProperty("Type", talkgroup.Type), new JProperty("Active", talkgroup.Active ? "yes" : "no"),
                        new JProperty("Creator", talkgroup.Creator));
                case "LIST_H8ME": return new JArray(Data.Blocks.Where(b => b.Blocked == Endpoint(arg, "ID").Id).Select(b => b.Blocker));
                case "LIST_D2ME": return new JArray(Data.Blocks.Where(b => b.Blocker == Endpoint(arg, "ID").Id).Select(b => b.Blocked));
                case "LIST_EPMD": return EndpointMetadata(Endpoint(arg, "ID"));
                case "UB_MEM":
                    string blocker = Endpoint(arg, "B_ID").Id, blocked = Endpoint(arg, "R_ID").Id;
                    if (Data.Blocks.RemoveAll(b => b.Blocker == blocker && b.Blocked == blocked) == 0) throw new Failure(NOT_FOUND, "Not blocked");
                    return null;
                case "CRT_TG":
                    string name = Name(arg);
                    if (Data.Incidents.Any(i => i.Name == name)) throw new Failure(CONFLICT, "Talkgroup exists: " + name);
                    string type = Required(arg, "TP").ToUpperInvariant();
                    if (type != "ADHOC" && type != "MANAGED") throw new Failure(BAD_REQUEST, "Unknown type " + type);
                    EndpointData creator = Endpoint(arg, "CT");
                    var created = new IncidentData
                    {
                        Id = "tg-" + Guid.NewGuid().ToString("N").Substring(0, 8), Name = name, Agency = creator.Agency, Creator = creator.Id,
                        Talkgroup = true, Type = type, Active = false, Members = new List<string> { creator.Id }
                    };
                    Data.Incidents.Add(created);
                    return null;
                case "DEL_TG":
                    IncidentData deleted = Talkgroup(arg);
                    Data.Incidents.Remove(deleted);
                    if (deleted.Active) mServer.Gateway.Withdraw(deleted);
                    return null;
                case "TG_OFL":
                    string owner = Endpoint(arg, "CT").Id;
                    foreach (IncidentData t in Data.Incidents.Where(i => i.Talkgroup && i.Creator == owner && i.Active).ToList()) SetActive(t, false);
                    return null;
                case "TG_OFL2": SetActive(Talkgroup(arg), false); return null;
                case "TG_ONL2": SetActive(Talkgroup(arg), true); return null;
                case "ADD_MEM":
                    IncidentData joined = Talkgroup(arg);
                    string member = Endpoint(arg, "ID").Id;
                    if (!joined.Members.Contains(member)) joined.Members.Add(member);
                    return null;
                case "DEL_MEM":
                    if (!Talkgroup(arg).Members.Remove(Endpoint(arg, "ID").Id)) throw new Failure(NOT_FOUND, "Not a member");
                    return null;
                default:
                    throw new Failure(BAD_REQUEST, "Unknown command " + command);
            }
        }

        /// <summary>
        /// Takes a talkgroup offline, as an operator of the server would.
        /// </summary>
        public void Offline(string name)
        {
            lock (Data) SetActive(Data.Talkgroup(name), false);
        }

        /// <summary>
        /// Brings a talkgroup back online, as an operator of the server would.
        /// </summary>
        public void Online(string name)
        {
            lock (Data) SetActive(Data.Talkgroup(name), true);
        }

        private void SetActive(IncidentData talkgroup, bool active)
        {
            if (talkgroup.Active == active) return;
            talkgroup.Active = active;
            if (active) mServer.Gateway.Announce(talkgroup);
            else mServer.Gateway.Withdraw(talkgroup);
        }

        private JArray Names(Func<IncidentData, bool> which)
        {
            return new JArray(Data.Incidents.Where(i => i.Talkgroup && which(i)).Select(i => WebUtility.UrlEncode(i.Name)));
        }

        private static string Required(JObject arg, string key)
        {
            string value = (string)arg[key];
            if (string.IsNullOrEmpty(value)) throw new Failure(BAD_REQUEST, "Missing " + key);
            return value;
        }

        private static string Name(JObject arg)
        {
            return WebUtility.UrlDecode(Required(arg, "TG"));
        }

        private IncidentData Talkgroup(JObject arg)
        {
            string name = Name(arg);
            return Data.Talkgroup(name) ?? throw new Failure(NOT_FOUND, "No talkgroup " + name);
        }

        private EndpointData Endpoint(JObject arg, string key)
        {
            string id = Required(arg, key);
            return Data.Endpoint(id) ?? throw new Failure(NOT_FOUND, "No endpoint " + id);
        }

        private JObject EndpointMetadata(EndpointData endpoint)
        {
            var mine = Data.Incidents.Where(i => i.Talkgroup && i.Members.Contains(endpoint.Id)).ToList();
            Func<string, bool, int> count = (type, active) => mine.Count(t => t.Type == type && t.Active == active);
            return new JObject(
                new JProperty("ADHOC_ACTIVE", count("ADHOC", true)), new JProperty("ADHOC_INACTIVE", count("ADHOC", false)),
                new JProperty("MANAGED_ACTIVE", count("MANAGED", true)), new JProperty("MANAGED_INACTIVE", count("MANAGED", false)),
                new JProperty("PANIC_ACTIVE", 0), new JProperty("PANIC_INACTIVE", 0),
                new JProperty("EP_STATUS", endpoint.Status == "UP" ? "up" : "down"),
                new JProperty("EP_CHANNELS", endpoint.Type == "CHAN" ? 1 : 0), new JProperty("EP_VNIC", 0));
        }

        public void Dispose()
        {
            mHttp.Dispose();
        }
    }
}
