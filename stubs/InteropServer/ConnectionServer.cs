// Part of the interoperability server stand-in (see Program.cs): the connection server, where a
// client signs in over HTTP and learns its roles and where its gateway and TIM service are.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Selmenex.Stubs.InteropServer
{
    public class ConnectionServer : IDisposable
    {
        private const string SESSION_COOKIE = "CSSESSION";

        private readonly InteropServer mServer;
        private readonly HttpStandIn mHttp;
        private readonly ConcurrentDictionary<string, string> mWebSessions = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// The users whose password reset was asked for, in order.
        /// </summary>
        public readonly ConcurrentQueue<string> PasswordResets = new ConcurrentQueue<string>();

        /// <summary>
        /// The users who logged out, in order.
        /// </summary>
        public readonly ConcurrentQueue<string> Logouts = new ConcurrentQueue<string>();

        public ConnectionServer(InteropServer server, IPAddress address, int port)
        {
            mServer = server;
            mHttp = new HttpStandIn(address, port, Handle);
        }

        public int Port => mHttp.Port;

        private HttpResponse Handle(HttpRequest request)
        {
            switch (request.Method + " " + request.Path)
            {
                case "POST /cs/rest/iws/login":
                    return SignIn(request, user =>
                    {
                        JObject info = Assignment(user);
                        info["roles"] = new JArray(user.Roles);
                        return info;
                    });
                case "GET /cs/rest/user/login":
                    return SignIn(request, user => new JObject(new JProperty("modes", new JArray(user.Roles))));
                case "GET /cs/rest/user/assignment":
                    return SignIn(request, Assignment);
                case "GET /cs/rest/user/session":
                    return SessionUser(request) != null ? new HttpResponse(200, "{}") : Error(401, "SESSION_INVALID", "No valid session");
                case "GET /cs/rest/user/logout":
                    string name = SessionUser(request);
                    string ignored;
                    if (name != null && mWebSessions.TryRemove(request.Cookie(SESSION_COOKIE), out ignored)) Logouts.Enqueue(name);
                    return new HttpResponse(200, "{}");
                case "POST /cs/rest/user/resetpw":
                    return ResetPassword(request);
                default:
                    return Error(404, "NOT_FOUND", "No such resource: " + request.Path);
            }
        }

        /// <summary>
        /// The Authorization header holds Base64 of "user:md5-hex-of-password".
        /// </summary>
        private HttpResponse SignIn(HttpRequest request, Func<UserData, JObject> answer)
        {
            UserData user = null;
            try
            {
                string token = (request.Header("Authorization") ?? "").Replace("Basic ", "");
                string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(token)).Split(new[] { ':' }, 2);
                UserData known = mServer.Data.User(pair[0]);
                if (known != null && pair.Length == 2 && pair[1] == Md5Hex(known.Password)) user = known;
            }
            catch (FormatException) { }
            if (user == null) return Error(401, "UNAUTHORIZED", "Bad credentials");

            string session = Guid.NewGuid().ToString("N");
            mWebSessions[session] = user.Name;
            var response = new HttpResponse(200, answer(user).ToString());
            response.Headers["Set-Cookie"] = SESSION_COOKIE + "=" + session + "; Path=/";
            return response;
        }

        /// <summary>
        /// Where the gateway and the TIM service are, with gateway credentials issued for this
        /// sign-in.
        /// </summary>
        private JObject Assignment(UserData user)
        {
            string address = mServer.Address.ToString();
            return new JObject(
                new JProperty("iws", new JObject(
                    new JProperty("ip", address),
                    new JProperty("port", mServer.Gateway.Port),
                    new JProperty("username", user.Name),
                    new JProperty("password", mServer.Gateway.IssuePassword(user.Name)),
                    new JProperty("endpoint", user.Name + "@" + address),
                    new JProperty("ivnic", "vnic-" + user.Name))),
                new JProperty("tim", new JObject(
                    new JProperty("ip", address),
                    new JProperty("port", mServer.TimPort))));
        }

        private string SessionUser(HttpRequest request)
        {
            string name;
            string session = request.Cookie(SESSION_COOKIE);
            return session != null && mWebSessions.TryGetValue(session, out name) ? name : null;
        }

        private HttpResponse ResetPassword(HttpRequest request)
        {
            string name = null;
            try { name = (string)JObject.Parse(request.Body)["username"]; }
            catch (Exception) { return Error(400, "BAD_REQUEST", "Expected {\"username\": ...}"); }
            if (mServer.Data.User(name) == null) return Error(404, "USER_NOT_FOUND", "Could not find user " + name);
            if (!mServer.Data.MailConfigured) return Error(400, "NO_MAIL", "Server not configured to send email");
            PasswordResets.Enqueue(name);
            return new HttpResponse(204);
        }

        private static HttpResponse Error(int status, string code, string message)
        {
            return new HttpResponse(status, new JObject(new JProperty("code", code), new JProperty("message", message)).ToString());
        }

        internal static string Md5Hex(string text)
        {
            var hex = new StringBuilder();
            foreach (byte b in MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text))) hex.Append(b.ToString("x2"));
            return hex.ToString();
        }

        public void Dispose()
        {
            mHttp.Dispose();
        }
    }
}
