/*
 * Builds a ConnectionInfo either from fixed loopback settings or from a server JSON configuration.
 * Callers set JsonConfig, UserAgent and LocalConnection, then call createConnectionInfo, which
 * picks one of the two builders by LocalConnection alone. The external builder reads gateway
 * fields from the "iws" object, falls back to "uri" and the root "vnic" object for missing values,
 * then derives TimUrl from "client-config" or, if that is absent, from "tim". Missing JSON raises
 * a LoginException with ERROR_JSON, and any failure while reading it raises one with ERROR_PARSE.
 */
using Selmenex.Commons.Http;
using Selmenex.Commons.Session;
using Newtonsoft.Json.Linq;
using System;
using System.Net;

namespace Selmenex.Commons.Service
{
    /// <summary>
    ///  Librarian object containing logic to implement ConnectionInfo instances from various JSON and provided data
    /// </summary>
    public class ConnectionInfoBuilder
    {
        /// <summary>
        /// Applied only to local connections; external ones keep the ConnectionInfo default
        /// Timeout.
        /// </summary>
        private static readonly int CONNECTION_TIMEOUT = 5000;
   
        /// <summary>
        ///   Json Object that has various settings for this type of connection,
        ///   differs between external and localhost instances.
        /// </summary>
        public JObject JsonConfig { private get;  set; }

        /// <summary>
        ///   The UserAgenet or RuntimeType of this connection
        /// </summary>
        public string UserAgent { private get; set; }

        /// <summary>
        ///   Is this connection to a localhost connection
        /// </summary>
        public bool LocalConnection { private get; set; }

        /// <summary>
        ///   Create a ConnectionInf object.
        /// </summary>
        /// <returns></returns>
        public ConnectionInfo createConnectionInfo()
        {
            ConnectionInfo connectionInfo;
            // When true, JsonConfig and UserAgent are ignored entirely, even if set.
            if (LocalConnection)
            {
                connectionInfo = createLocalConnectionInfo();
            }
            else
            {
                connectionInfo = createExternalConnectionInfo();
            }
            return connectionInfo;
        }

        /// <summary>
        ///  Create a ConnectionInfo object from a JSON (external) type source
        /// </summary>
        /// <returns></returns>
        protected ConnectionInfo createExternalConnectionInfo()
        {
            var connectionInfo = new ConnectionInfo();
            if (JsonConfig != null)
            {
                try
                {
                    var rootObject = JsonConfig;
                    JToken token = null;
                    var iwsObj = rootObject["iws"] as JObject;
                    if (iwsObj != null)
                    {
                        // Every key is optional, and an absent key leaves the property at its
                        // default: port 0, strings null. A value that cannot be converted throws
                        // and ends up as ERROR_PARSE.
                        if (iwsObj.TryGetValue("port", out token))
                        {
                            connectionInfo.XmlGatewayPort = token.Value<int>();
                        }

                        if (iwsObj.TryGetValue("ip", out token))
                        {
                            connectionInfo.XmlGatewayIp = token.Value<string>();
                        }
                        if (iwsObj.TryGetValue("host", out token))
                        {
                            connectionInfo.Host = token.Value<string>();
                        }
                        if (iwsObj.TryGetValue("endpoint", out token))
                        {
                            connectionInfo.EndpointURI = token.Value<string>();
                        }
                        if (iwsObj.TryGetValue("ivnic", out token))
                        {
                            connectionInfo.Ivnic = token.Value<string>();
                        }
                        if (iwsObj.TryGetValue("password", out token))
                        {
                            connectionInfo.Password = token.Value<string>();
                        }
                        if (iwsObj.TryGetValue("username", out token))
                        {
                            connectionInfo.UserName = token.Value<string>();
                        }
                        connectionInfo.UserAgent = UserAgent;

                        connectionInfo.LocalInstance = false;
                        // "uri" is read only when "endpoint" was absent, null or empty, so
                        // "endpoint" wins when both are present.
                        if (string.IsNullOrEmpty(connectionInfo.EndpointURI))
                        {
                            if (iwsObj.TryGetValue("uri", out token))
                            {
                                connectionInfo.EndpointURI = token.Value<string>();
                            }
                        }
                        if (string.IsNullOrEmpty(connectionInfo.Ivnic))
                        {
                            // This fallback reads the nested "uri" of the root-level "vnic"
                            // object, not a key inside "iws".
                            if (rootObject.TryGetValue("vnic", out token))
                            {
                                connectionInfo.Ivnic = token["uri"].Value<string>();
                            }
                        }
                    }
                    else
                    {
                        // Thrown inside the try, so the catch below rewraps it as a LoginException
                        // with ERROR_PARSE, keeping this exception as the inner one.
                        throw new ServiceException("Empty IWS JSON message, check your connection server returned data");
                    }
                    var clientConfigObj = rootObject["client-config"] as JObject;
                    if (clientConfigObj != null)
                    {
                        var newItems = clientConfigObj["atTeamMode"] as JArray;
                        if (newItems != null && newItems.Count > 0)
                        {
                            var newItem = newItems[0] as JObject;
                            if ("tim".Equals(newItem["key"]?.ToString(), StringComparison.OrdinalIgnoreCase))
                            {
                                var value = newItem["value"]?.ToString();
                                var vals = value.Split(';');
                                connectionInfo.TimUrl = "http://" + vals[0];
                            }
                        }
                    }
                    else
                    {
                        // "tim" is consulted only when "client-config" is missing. If
                        // "client-config" exists but has no matching entry, TimUrl stays null.
                        var timObj = rootObject["tim"] as JObject;
                        if (timObj != null)
                        {
                            connectionInfo.TimUrl = string.Format("http://{0}:{1}", timObj["ip"].ToString(), timObj["port"].ToString());
                        }
                    }
                }
                catch (Exception e)
                {
                    // Every exception from the parsing block, including the ServiceException
                    // above, surfaces here as ERROR_PARSE.
                    throw new LoginException(LoginException.LoginError.ERROR_PARSE, "Error reading JSONResponse from server!", e);
                }

            }
            else
            {
                throw new LoginException(LoginException.LoginError.ERROR_JSON, "Empty JSON message, check your connection server returned data");
            }

            return connectionInfo;
        }

        /// <summary>
        ///  Generates ConnectionInfo bases on known local settings.
        /// </summary>
        /// <returns></returns>
        protected ConnectionInfo createLocalConnectionInfo()
        {
            // XmlGatewayPort stays 0 and TimUrl and UserAgent stay null. The explicit nulls match
            // the defaults that the parameterless constructor already leaves.
            return new ConnectionInfo
            {
                XmlGatewayIp = IPAddress.Loopback.ToString(),
                Host = null,
                EndpointURI = null,
                Ivnic = null,
                Password = null,
                UserName = null,
                Timeout = CONNECTION_TIMEOUT,
                LocalInstance = true
            };
        }
    }
}
