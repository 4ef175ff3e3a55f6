using Selmenex.Commons.Session;
using Selmenex.Commons.Http;
using System.Text;

namespace Selmenex.Commons.Service
{
    /// <summary>
    /// Settings needed to open a session, filled by ConnectionInfoBuilder; the constructor is
    /// internal so instances come from the builder within this assembly.
    /// </summary>
    public class ConnectionInfo
    {
        /// <summary>
        ///  Default list of capabilities a any node has to send to the server  
        /// </summary>
        private const string CONNECT_CAPABILITIES = "interactive audio fileshow filetx filerx videotx videorx";

        public Roles Role { get; set; } = new Roles();

        /// <summary>
        /// Timeout defaults to 5000; its unit is not fixed by this class.
        /// </summary>
        public int Timeout { get; set; } = 5000;

        public RuntimeType Type { get; set; } = RuntimeType.DOTNET;

        internal ConnectionInfo() { }

        /// <summary>
        /// the server ip address to connect to for xml gateway access
        /// </summary>
        public string XmlGatewayIp { get; set; }

        /// <summary>
        /// the server port to connect to for xml gateway access
        /// </summary>
        public int XmlGatewayPort { get; set; } = 0;

        /// <summary>
        ///  Address and port where a Tim server happens to be running. 
        /// </summary>
        public string TimUrl { get; set; }

        public string EndpointURI { get; set; }
        public string Ivnic { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public bool LocalInstance { get; set; }

        public string UserAgent { get; set; }

        public string Host { get; set; }

        /// <summary>
        /// the url to connect to and login at. This is an actual url returned by the server defining what host and at what address the
        /// login sequence has to take place. port, path, host, query parameters are defined from this url
        /// </summary>
        public IRestURL ConnectionServerUrl { get; set; }

        /// <summary>
        /// Zero is the default when no login timeout is configured.
        /// </summary>
        public int LoginTimeoutSeconds { get; set; } = 0;

        /// <summary>
        ///  Request capabilities to pass to server upon connection.
        /// </summary>
        /// <returns></returns>
        public string getRequestCapabilities()
        {
            var request = new StringBuilder(CONNECT_CAPABILITIES);

            // The talkgroup capability is advertised only for the TEAM role, e.g. the default list
            // followed by " talkgroup".
            if (Role.getRoles().Contains(Selmenex.Commons.Role.TEAM))
            {
                request.Append(" talkgroup");
            }

            return request.ToString();
        }

        /// <summary>
        /// Every field compared here is also mixed into GetHashCode, so equal objects hash equally;
        /// keep both in step when adding a field.
        /// </summary>
        public override bool Equals(object o)
        {
            if (this == o) return true;
            ConnectionInfo that = o as ConnectionInfo;
            if (that != null)
            {
                if (XmlGatewayPort != that.XmlGatewayPort) return false;
                if (Timeout != that.Timeout) return false;
                if (LoginTimeoutSeconds != that.LoginTimeoutSeconds) return false;
                if (LocalInstance != that.LocalInstance) return false;
                if (!System.String.Equals(XmlGatewayIp, that.XmlGatewayIp)) return false;
                if (!System.String.Equals(TimUrl, that.TimUrl)) return false;
                if (!System.String.Equals(EndpointURI, that.EndpointURI)) return false;
                if (!System.String.Equals(Ivnic, that.Ivnic)) return false;
                if (!System.String.Equals(UserName, that.UserName)) return false;
                if (!System.String.Equals(Password, that.Password)) return false;
                if (!System.String.Equals(UserAgent, that.UserAgent)) return false;
                if (!System.String.Equals(Host, that.Host)) return false;
                if (!System.Object.Equals(Role, that.Role)) return false;
                if (Type != that.Type) return false;
                // ConnectionServerUrl equality is delegated to its own Equals; two nulls count as
                // equal.
                return ConnectionServerUrl == null ? that.ConnectionServerUrl == null : ConnectionServerUrl.Equals(that.ConnectionServerUrl);
            }
            return false;
        }

        public override int GetHashCode()
        {
            var result = XmlGatewayIp != null ? XmlGatewayIp.GetHashCode() : 0;
            // Each step multiplies by 31 and adds the next field; int arithmetic wraps on overflow
            // without error.
            result = 31 * result + XmlGatewayPort;
            result = 31 * result + Timeout;
            result = 31 * result + (TimUrl != null ? TimUrl.GetHashCode() : 0);
            result = 31 * result + (EndpointURI != null ? EndpointURI.GetHashCode() : 0);
            result = 31 * result + (Ivnic != null ? Ivnic.GetHashCode() : 0);
            result = 31 * result + (UserName != null ? UserName.GetHashCode() : 0);
            result = 31 * result + (Password != null ? Password.GetHashCode() : 0);
            result = 31 * result + (UserAgent != null ? UserAgent.GetHashCode() : 0);
            result = 31 * result + (Host != null ? Host.GetHashCode() : 0);
            result = 31 * result + (Role != null ? Role.GetHashCode() : 0);
            result = 31 * result + Type.GetHashCode();
            result = 31 * result + LoginTimeoutSeconds;
            result = 31 * result + (ConnectionServerUrl != null ? ConnectionServerUrl.GetHashCode() : 0);
            result = 31 * result + (LocalInstance ? 1 : 0);
            return result;
        }

        public override string ToString()
        {
            // The output includes the password in plain text.
            return "ConnectionInfo{" +
                "mXmlGatewayIp='" + XmlGatewayIp + '\'' +
                ", mXmlGatewayPort=" + XmlGatewayPort +
                ", mTimeout=" + Timeout +
                ", mTimUrl='" + TimUrl + '\'' +
                ", mEndpointURI='" + EndpointURI + '\'' +
                ", mIvnic='" + Ivnic + '\'' +
                ", mUserName='" + UserName + '\'' +
                ", mPassword='" + Password + '\'' +
                ", mUserAgent='" + UserAgent + '\'' +
                ", mHost='" + Host + '\'' +
                ", mRole=" + Role +
                ", mType=" + Type +
                ", mLoginTimeoutSeconds=" + LoginTimeoutSeconds +
                ", mRestUrl=" + ConnectionServerUrl?.Url +
                ", mLocalInstance=" + LocalInstance +
                '}';
        }
    }
}
