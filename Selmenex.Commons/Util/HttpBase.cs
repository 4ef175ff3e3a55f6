/*
 * Creates the HttpWebRequest that HttpURLConnection.SendRequest sends. It copies every header in
 * the collection and sets keep-alive, the method, a default content type, a proxy when a server
 * name was given, no automatic redirects, and the default credentials when NwCred is true. The
 * constructor only stores its arguments.
 */
using System.Collections.Specialized;
using System.Net;

namespace Selmenex.Commons.Util
{
    class HttpBase
    {
        private string UserName = null;
        private string UserPwd = null;
        private string ProxyServer = null;
        private int ProxyPort = 80;

        private string Request = null;

        public HttpBase(string HttpUserName, string HttpUserPwd, string HttpProxyServer, int HttpProxyPort, string HttpRequest)
        {
            UserName = HttpUserName;
            UserPwd = HttpUserPwd;
            ProxyServer = HttpProxyServer;
            ProxyPort = HttpProxyPort;
            Request = HttpRequest;
        }

        public virtual HttpWebRequest CreateWebRequest(string uri, NameValueCollection collHeader, string RequestMethod, bool NwCred)
        {
            HttpWebRequest HwRqst;

            HwRqst = (HttpWebRequest)WebRequest.Create(uri);


            HwRqst.KeepAlive = true; //切换到Keep Alive.

            HwRqst.Method = RequestMethod; //POST or GET on the website service.

            // Headers are added in collection order, with one value per name when the collection
            // was filled through HttpURLConnection.AddHeader.
            int Count = collHeader.Count;
            for (int I = 0; I < Count; I++)
            {
               string Key = collHeader.Keys[I];
                string Val = collHeader[I];

                HwRqst.Headers.Add(Key, Val);
            }

            // A default that SendRequest replaces whenever its own ContentType is set.
            HwRqst.ContentType = "text/html";

            // A null or empty server name means a direct connection; otherwise the port passed to
            // the constructor is used with it.
            if ((ProxyServer != null) && (ProxyServer.Length > 0))
            {
                HwRqst.Proxy = new WebProxy(ProxyServer, ProxyPort); //设置代理服务器
            }

            // A 3xx reply is returned as the response instead of being followed.
            HwRqst.AllowAutoRedirect = false;

            if (NwCred)
            {
                HwRqst.Credentials = CredentialCache.DefaultCredentials;
            }

            return HwRqst;
        }


    }
}
