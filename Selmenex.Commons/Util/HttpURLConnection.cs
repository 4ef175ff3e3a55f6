/*
 * Wraps one configurable HTTP exchange: callers set method, headers, timeouts and caching, then
 * call SendRequest. SendRequest builds the request through HttpBase, writes the optional body as
 * UTF-8 and returns the body of a 2xx reply. The outcome is left on the object for callers to
 * inspect: ResponseCode, ErrorResponse (status description or error body) and Exception, set only
 * when SendRequest throws. A server error status does not throw; only transport failures and other
 * exceptions do. Cookies for every connection go through EPSWSession.CookieJar.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;
using Selmenex.Commons.Session;

namespace Selmenex.Commons.Util
{
    public class HttpURLConnection
    {
        public string UserName { get; set; }

        public string UserPwd { get; set; }

        public string ProxyServer { get; set; }

        public int ProxyPort { get; set; }

        public string RequestMethod { get; set; } = "GET";

        public string ContentType { get; set; }

        public string Accept { get; set; }

        /// <summary>
        /// Timeouts are in milliseconds, and zero or negative means no timeout. The defaults are 30
        /// seconds here and 3,000,000 ms, fifty minutes, for reads and writes.
        /// </summary>
        public int RequestResponseTimeout { get; set; } = 30000;

        public int ReadWriteTimeout { get; set; } = 3000000;
        
        private string URI = null;

        private string Request = null;

        private HttpStatusCode responseCode;

        /// <summary>
        /// True only while the single retry after a WebException with no response is running; it
        /// stops SendRequest from retrying more than once.
        /// </summary>
        private bool closedError = false;

        public HttpStatusCode ResponseCode
        {
            get => responseCode;
            set => responseCode = value;
        }

        public Exception Exception { get; set; }
        
        public string ErrorResponse { get; set; }

        public RequestCacheLevel Caching { get; set; }
        
        private NameValueCollection headers = new NameValueCollection();
        
        /// <summary>
        /// A blank request means no body is written; a blank URI is refused with
        /// ArgumentNullException.
        /// </summary>
        public HttpURLConnection(string pRequest, string pURI)
        {
            if (!string.IsNullOrWhiteSpace(pRequest))
            {
                Request = pRequest;
            }

            if (string.IsNullOrWhiteSpace(pURI))
            {
                throw new ArgumentNullException("pURI", "The URI parameter must not be null or blank.");
            }

            URI = pURI;
        }

        /// <summary>
        /// A later call with the same name replaces the earlier value.
        /// </summary>
        public void AddHeader(string name, string value)
        {
            headers[name] = value;
        }

        /// <summary>
        /// Returns the body of a 2xx reply, or an empty string for other statuses, which are
        /// reported through ResponseCode and ErrorResponse instead. ResponseCode and Exception are
        /// reset at the start of every call, retries included.
        /// </summary>
        public String SendRequest()
        {
            string ResponseData = "";
            ResponseCode = 0;
            Exception = null;
            HttpWebResponse HwRpns;
            HttpBase httpBase = new HttpBase(UserName, UserPwd, ProxyServer, ProxyPort, Request);

            try
            {
                HttpWebRequest HwRqst = httpBase.CreateWebRequest(URI, headers, RequestMethod, true);

                if (!string.IsNullOrEmpty(ContentType))
                {
                    HwRqst.ContentType = ContentType;
                }
                
                if (!string.IsNullOrEmpty(Accept))
                {
                    HwRqst.Accept = Accept;
                }

                HwRqst.CookieContainer = EPSWSession.CookieJar;
                // Zero or negative becomes -1, which HttpWebRequest treats as infinite.
                HwRqst.Timeout = RequestResponseTimeout <= 0 ? -1 : RequestResponseTimeout;
                HwRqst.ReadWriteTimeout = ReadWriteTimeout <= 0 ? -1 : ReadWriteTimeout;

                // The policy is replaced only when Caching differs from the level the request
                // would use anyway; Caching starts as RequestCacheLevel.Default.
                var originalCachingPolicy = HwRqst.CachePolicy?.Level ?? WebRequest.DefaultCachePolicy?.Level ?? RequestCacheLevel.Default;
                if (Caching != originalCachingPolicy) HwRqst.CachePolicy = new RequestCachePolicy(Caching);

                if (!String.IsNullOrEmpty(Request))
                {
                    using (Stream SsReqData = HwRqst.GetRequestStream())
                    {
                        byte[] SendData = Encoding.UTF8.GetBytes(Request);
                        SsReqData.Write(SendData, 0, SendData.Length);
                    }
                }

                HwRpns = (HttpWebResponse)HwRqst.GetResponse();

                closedError = false;
                ResponseCode = HwRpns.StatusCode;

                // On success this holds the status description, such as "OK".
                ErrorResponse = HwRpns.StatusDescription;

                // The body is read only for 2xx; for other codes reaching here the status
                // description is kept in ErrorResponse (an error status keeps its body, below).
                if (ResponseCode >= HttpStatusCode.OK && ResponseCode < HttpStatusCode.MultipleChoices)
                {
                    using (StreamReader SrReadData = new StreamReader(HwRpns.GetResponseStream()))
                    {
                        ResponseData = SrReadData.ReadToEnd();
                    }
                }

                HwRpns.Close();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                // The server answered with an error status: its code and body are kept for the
                // caller, as for any other status.
                using (var response = (HttpWebResponse)ex.Response)
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    ResponseCode = response.StatusCode;
                    ErrorResponse = reader.ReadToEnd();
                }
                closedError = false;
            }
            catch (WebException ex)
            {
                if (!closedError)
                {
                    closedError = true;
                    return SendRequest();
                }
                closedError = false;
                Exception = ex;
                throw (CatchHttpExceptions(ResponseData = ex.Message));
            }
            catch (Exception ex)
            {
                Exception = ex;
                throw new Exception(ResponseData = ex.Message);
            }
            finally
            {
                httpBase = null;
            }
            return ResponseData;
        }

        /// <summary>
        /// Only builds the exception; the caller throws it.
        /// </summary>
        private WebException CatchHttpExceptions(string ErrMsg)
        {
            ErrMsg = "Error During Web Interface. Error is: " + ErrMsg;
            return new WebException(ErrMsg);
        }
    }
}
