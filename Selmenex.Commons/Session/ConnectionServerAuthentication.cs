/*
 * Logs a user in to a Connection Server over REST and builds the ConnectionInfo for the session,
 * and separately asks the server to send a password reset. getInfo first tries one POST to the
 * login URL that returns both roles and configuration; when that fails it falls back to two
 * further requests, one for the modes and then one for the assignment info. Each of those three
 * login requests carries an Authorization header from createBasicAuthorization and has its status
 * checked by validateResponse. validateResponse throws LoginException with a LoginErrorResponse
 * parsed by parseErrorBody. The role flags read from the server pick the user agent string and are
 * checked against the requested role before getInfo returns.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Collections.Generic;
using Selmenex.Commons.Http;
using Selmenex.Commons.Service;
using Selmenex.Commons.Util;
using Selmenex.Util;

namespace Selmenex.Commons.Session
{
	/// <summary>
	/// Holds the credentials, the IRestURL that supplies each connection and the requested role,
	/// all fixed at construction. The constructor is internal, so instances come from
	/// ConnectionServerAuthenticationBuilder or other code in the assembly.
	/// </summary>
	public class ConnectionServerAuthentication
	{
	    private static readonly string APPLICATION_JSON = "application/json";

	    private static readonly string ERROR_MSG = "Error connecting to Connection Server";

	    private readonly IRestURL mRestUrl;
	    private readonly Role mRequestedRole;
	    private readonly string mUsername;
	    private readonly string mPassword;

	    internal ConnectionServerAuthentication(string username, string password, IRestURL restUrl, Role requestedRole)
	    {
		    mUsername = username;
		    mPassword = password;
		    mRestUrl = restUrl;
		    mRequestedRole = requestedRole;
        }

        /// <summary>
        /// Posts {"username": ...} as JSON through the connection returned by getPasswordReset. It
        /// returns normally only when the reply is 204 No Content and SendRequest recorded no
        /// exception; any other outcome becomes a PasswordResetException whose code is chosen from
        /// the reply's "message" text.
        /// </summary>
        public void sendPasswordReset()
        {
            try
            {
                JObject json = new JObject(new JProperty("username", mUsername));
                HttpURLConnection connection = mRestUrl.getPasswordReset(json.ToString());

                //Set the Connection Method
                connection.RequestMethod = "POST";
                connection.ContentType = APPLICATION_JSON;
                connection.Accept = APPLICATION_JSON;
                connection.RequestResponseTimeout = 5000;
                connection.SendRequest();

                // SendRequest reads the body into ErrorResponse only for error statuses. A 200
                // reply therefore leaves the status description, such as "OK", in ErrorResponse;
                // parsing that fails and ends as UNEXPECTED_RESPONSE below.
                if (connection.ResponseCode != HttpStatusCode.NoContent || connection.Exception != null)
                {
                    JObject o = JObject.Parse(connection.ErrorResponse);
                    var token = o.Properties().FirstOrDefault(p => p.Name == "message");
                    var msg = token?.Value.ToString();
                    // A body with no message field is an unexpected response.
                    if (msg != null)
                    {
                        // These are substring tests in this order, so a message such as "Could not
                        // find user x" gives UNKNOWN_USER, and a message matching neither phrase
                        // gives UNKNOWN with the server's text.
                        if (msg.Contains("Could not find user"))
                            throw new PasswordResetException(PasswordResetException.Code.UNKNOWN_USER, msg);
                        if (msg.Contains("Server not configured to send email"))
                            throw new PasswordResetException(PasswordResetException.Code.SERVER_NOT_CONFIGURED_FOR_EMAIL, msg);
                        throw new PasswordResetException(PasswordResetException.Code.UNKNOWN, msg);
                    }
                    throw new PasswordResetException(PasswordResetException.Code.UNEXPECTED_RESPONSE, "no message in response");
                }
            }
            catch (WebException e)
            {
                // SendRequest throws WebException only after its own single retry of a request
                // that got no response, so this branch covers network failures and timeouts.
                throw new PasswordResetException(PasswordResetException.Code.UNKNOWN, "WebException ", e);
            }
            catch (Newtonsoft.Json.JsonReaderException e)
            {
                // Raised when the reply is not JSON, for example an HTML error page or the plain
                // status text of a 2xx reply other than 204.
                throw new PasswordResetException(PasswordResetException.Code.UNEXPECTED_RESPONSE, "unable to parse message", e);
            }
        }

        /// <summary>
        /// Returns the connection info with Role set to the roles found and ConnectionServerUrl set
        /// to the IRestURL used. fetchRolesAndConnectionInfo wraps every failure as LoginException,
        /// so any failure of the single login request, or a reply that is not JSON, sends control
        /// to the fallback. Failures inside the fallback are not caught and reach the caller.
        /// </summary>
        public ConnectionInfo getInfo() {
			Roles roles;
			ConnectionInfo connectionInfo;
			string userAgent;
			try {
                JObject response = JObject.Parse(fetchRolesAndConnectionInfo());
		        // A reply without a "roles" array gives a Roles with no flags instead of an
		        // exception, so it does not trigger the fallback. A "roles" value that is not an
		        // array throws InvalidCastException, which is not caught here.
		        JArray jsonRoles = (JArray) response["roles"];
		        roles = getRolesFromJSONArray(jsonRoles);
				userAgent = createUserAgent(roles);
				connectionInfo = new ConnectionInfoBuilder
				{
					JsonConfig = response,
					UserAgent = userAgent
				}.createConnectionInfo();
	        }
			catch (Exception e) when (e is LoginException || e is JsonReaderException) {
				// Modes are fetched first because the user agent sent with the assignment info
				// request is derived from them.
				roles = fetchModes();
				userAgent = createUserAgent(roles);
				connectionInfo = fetchConnectionInfo(userAgent);
			}
			// The role check runs after either path, so a user without the requested role is
			// refused even when the connection info was fetched successfully.
			validateRole(roles);
			connectionInfo.Role = roles;
			connectionInfo.ConnectionServerUrl = mRestUrl;
			return connectionInfo;
        }

        /// <summary>
        /// Returns Base64 of the UTF-8 bytes of the username, a colon and StringHash.ToHex of the
        /// password. For example, if ToHex returned "ff" for user "a", the token "a:ff" encodes to
        /// "YTpmZg==". Any exception, including one from ToHex, becomes LoginException
        /// BASIC_AUTHORIZATION.
        /// </summary>
        internal string createBasicAuthorization(string username, string password)
        {
            try
            {
                string passwordHash = StringHash.ToHex(password);
                string token = username + ":" + passwordHash;
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(token));
            }
            catch (Exception e)
            {
                throw new LoginException(LoginException.Code.BASIC_AUTHORIZATION, "Error creating Basic Authorization token", e);
            }
        }

        /// <summary>
        /// Requests the assignment info with the user agent and Authorization headers and a 5
        /// second timeout. validateResponse throws on any status but 200 or 202, and ConnectionInfo
        /// is built from the JSON body. Only a JSON parse failure is turned into LoginException
        /// UNKNOWN here; exceptions from SendRequest, createBasicAuthorization and validateResponse
        /// pass through unchanged.
        /// </summary>
        protected ConnectionInfo fetchConnectionInfo(string userAgent)
        {
            try
            {
                HttpURLConnection connection = mRestUrl.getAssignmentInfoConnection();
                connection.Accept = APPLICATION_JSON;
                connection.AddHeader("X-SelmenexEdge-UserAgent", userAgent);
                connection.AddHeader("Authorization", createBasicAuthorization(mUsername, mPassword));
                connection.RequestResponseTimeout = 5000;

                string response = connection.SendRequest();
                validateResponse(connection);

                JObject jsonConfig = JObject.Parse(response);
                return new ConnectionInfoBuilder
                {
                    JsonConfig = jsonConfig,
                    UserAgent = userAgent
                }.createConnectionInfo();
            }
            catch (JsonReaderException e)
            {
                throw new LoginException(LoginException.Code.UNKNOWN, ERROR_MSG, e);
            }
        }

        /// <summary>
        /// Reads the user's modes from the "modes" array of the reply, with 5 second request and
        /// read timeouts, and allows a cached copy when one is available. Status errors surface
        /// from validateResponse, a body that is not JSON becomes LoginException NO_MODES, and a
        /// missing "modes" array yields a Roles with no flags.
        /// </summary>
        protected Roles fetchModes()
        {
            try
            {
                HttpURLConnection connection = mRestUrl.getModesURLConnection();
                connection.Accept = APPLICATION_JSON;
                connection.AddHeader("Authorization", createBasicAuthorization(mUsername, mPassword));
                connection.RequestResponseTimeout = 5000;
                connection.ReadWriteTimeout = 5000;
                connection.Caching = RequestCacheLevel.CacheIfAvailable;

                string response = connection.SendRequest();
                validateResponse(connection);

                JObject json = JObject.Parse(response);
                JArray jsonRoles = (JArray) json["modes"];
                return getRolesFromJSONArray(jsonRoles);
            }
            catch (JsonReaderException e)
            {
                throw new LoginException(LoginException.Code.NO_MODES, "Unable to establish a valid mode with provided users credentials!", e);
            }
        }

		protected string createUserAgent(Roles availableRoles)
	    {                
		    var sb = new StringBuilder(22);
			sb.Append("Windows/DotNet/");

			if (availableRoles.Command && availableRoles.Dispatch) {
				sb.Append("@Command(Dispatch)/");
		    }
			else {
			  // Command takes priority over Team when the requested role is ANY.
			  if (availableRoles.Command && (mRequestedRole == Role.COMMAND || mRequestedRole == Role.ANY)) { 
				     sb.Append("@Command/");
			  } else if (availableRoles.Team && (mRequestedRole == Role.TEAM || mRequestedRole == Role.ANY)) { 
							sb.Append("@Team/");
			  }
			}
				
			sb.Append("1.0");
		    return sb.ToString();
		}

	    /// <summary>
	    /// found starts true and means no match yet; it is cleared at the first role equal to the
	    /// requested one. If it stays true, including when getRoles returns null, LoginException
	    /// INCORRECT_MODE is thrown.
	    /// </summary>
	    private void validateRole(Roles modes)
	    {
		    bool found = true;
		    List<Role> r = modes.getRoles();
		    if (r != null) {
			    foreach (Role rt in r) {
				    // A requested role of ANY matches any role the user has, but an empty role
				    // list still fails.
				    if (rt == mRequestedRole || mRequestedRole == Role.ANY) {
					    found = false;
					    break;
				    }     
			    }
		    }
		    if (found)
        	    throw new LoginException(LoginException.Code.INCORRECT_MODE, "No matching mode for this user");
	    }

        /// <summary>
        /// Only 200 OK and 202 Accepted pass; 404, 401, 400 and 500 map to NO_SERVER,
        /// BASIC_AUTHORIZATION, BAD_REQUEST and UNKNOWN. Every other status, other 2xx codes
        /// included, throws UNKNOWN with the status name appended, for example "Server Code
        /// Forbidden" for 403. Each thrown exception carries the parsed error body.
        /// </summary>
        private void validateResponse(HttpURLConnection httpURLConnection)
        {
	        LoginErrorResponse loginErrorResponse = null;

	        switch (httpURLConnection.ResponseCode) {
			        case HttpStatusCode.NotFound:
				        loginErrorResponse = parseErrorBody(httpURLConnection);
				        throw new LoginException(LoginException.Code.NO_SERVER, "404 - A server can not be found at this url", loginErrorResponse);
			        case HttpStatusCode.Unauthorized:
				        loginErrorResponse = parseErrorBody(httpURLConnection);
				        throw new LoginException(LoginException.Code.BASIC_AUTHORIZATION, "401 - unauthorized", loginErrorResponse);
			        case HttpStatusCode.BadRequest:
				        loginErrorResponse = parseErrorBody(httpURLConnection);
				        throw new LoginException(LoginException.Code.BAD_REQUEST, "400 - Bad Request", loginErrorResponse);
			        case HttpStatusCode.InternalServerError:
				        loginErrorResponse = parseErrorBody(httpURLConnection);
				        throw new LoginException(LoginException.Code.UNKNOWN, "There is a problem on the server", loginErrorResponse);
			        case HttpStatusCode.Accepted:
				        break;
			        case HttpStatusCode.OK:
				        break;
			        default:
				        loginErrorResponse = parseErrorBody(httpURLConnection);
				        throw new LoginException(LoginException.Code.UNKNOWN, "There is a problem on the server, please try to login again! Server Code " + httpURLConnection.ResponseCode, loginErrorResponse);
		        }
        }

        /// <summary>
        /// POSTs to the login URL with Authorization and 15 second request and read timeouts, and
        /// returns the raw body holding both roles and configuration. Every exception, the specific
        /// LoginException from validateResponse included, is rethrown as LoginException UNKNOWN
        /// with the original as inner exception. That rethrow is what lets getInfo fall back.
        /// </summary>
        private string fetchRolesAndConnectionInfo()
        {
            try
            {
                HttpURLConnection connection = mRestUrl.getIWSLoginURLConnection();

                connection.UserName = mUsername;
                connection.UserPwd = mPassword;
                connection.RequestMethod = "POST";
                connection.AddHeader("Authorization", createBasicAuthorization(mUsername, mPassword));
                connection.RequestResponseTimeout = 15000;
                connection.ReadWriteTimeout = 15000;
                
                string response = connection.SendRequest();
                validateResponse(connection);
                return response;
            }
            catch (Exception e)
            {
                throw new LoginException(LoginException.Code.UNKNOWN, ERROR_MSG, e);
            }
        }

	    /// <summary>
	    /// Reads the transport exception message when SendRequest recorded one, otherwise
	    /// ErrorResponse. Text starting with "&lt;" is kept whole as Response. Otherwise anything
	    /// after the last '}' is cut before parsing, so {"code":"E1","message":"m"} followed by a
	    /// newline yields Key "E1" and Response "m", and absent fields become "none". Null text,
	    /// text with no '}' (cut to empty) and invalid JSON all end in the fixed no-response
	    /// message, with Key left unset.
	    /// </summary>
	    private LoginErrorResponse parseErrorBody(HttpURLConnection connection) {
		    LoginErrorResponse loginErrorResponse = new LoginErrorResponse();
		    try {
				string response = connection.Exception == null ? connection.ErrorResponse : connection.Exception.Message;
				if (response.StartsWith("<")) {
					loginErrorResponse.Response = response;
				} else {
					JObject result = JObject.Parse(@response.Substring(0, response.LastIndexOf('}') + 1));
					JToken jsonToken;
					if (result.TryGetValue("code", out jsonToken)) {
						loginErrorResponse.Key = jsonToken.Value<string>();
					} else {
						loginErrorResponse.Key = "none";
					}
					if (result.TryGetValue("message", out jsonToken)) {
						loginErrorResponse.Response = jsonToken.Value<string>();
					} else {
						loginErrorResponse.Response = "none";
					}
				}
		    } catch (Exception) {
				loginErrorResponse.Response = "Error: Connection Server gave no response back";
		    }
		    return loginErrorResponse;
	    }

        private Roles getRolesFromJSONArray(JArray jsonRoles) {
		    Roles roles = new Roles();
		    if (jsonRoles != null) {
			    for (int i = 0; i < jsonRoles.Count; i++) {
					string str = jsonRoles[i].Value<string>();
					if ("@Team".Equals(str, StringComparison.OrdinalIgnoreCase)) {
						roles.Team = true;
					} else if ("@Command".Equals(str, StringComparison.OrdinalIgnoreCase)) {
						roles.Command = true;
					} else if ("Dispatch".Equals(str, StringComparison.OrdinalIgnoreCase)) {
						roles.Dispatch = true;
					}
			    }
		    }
		    return roles;
	    }
    }
}
