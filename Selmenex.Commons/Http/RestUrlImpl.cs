/*
 * Normalizes a server address to an http or https base and hands out HttpURLConnection objects for
 * fixed REST paths under it. The constructor validates the address, so an instance holds a
 * decorated, parseable base. Each getter appends its path to that text and turns any failure into
 * a LoginException, or into a PasswordResetException for the reset path.
 */
using System;

using Selmenex.Commons.Session;
using Selmenex.Commons.Util;

namespace Selmenex.Commons.Http
{
    /// <summary>
    /// Rest url implementation.
    /// </summary>
    internal class RestUrlImpl : IRestURL
    {
        private const string LOGIN_REST_PATH = "/cs/rest/user/login";
        private const string LOGIN_REST_PATH_IWS = "/cs/rest/iws/login";
        private const string ASSIGNMENT_REST_PATH = "/cs/rest/user/assignment";
        private const string VALIDATE_REST_PATH = "/cs/rest/user/session";
        private const string LOGOUT_REST_PATH = "/cs/rest/user/logout";
        private const string URL_ERROR_MESSSAGE = "Invalid URL";
        private const string PASSWORD_RESET = "/cs/rest/user/resetpw";

        /// <summary>
        /// The decorated base URL as text; each connection path is appended to it by string
        /// concatenation.
        /// </summary>
        private string mUrl;


        public RestUrlImpl(string url)
        {
            validateUrl(url);
        }

        public void validateUrl(string url)
        {
            // Blank or null input fails with code 1 before any decoration.
            if(string.IsNullOrWhiteSpace(url))
            {
                throw new LoginException(1, "Connection URL does not contain a Realm. Please check your server url");
            }
            try
            {
                // Assigned before parsing, so the error message below shows the decorated form; a
                // LoginException from decorateHttp for a wrong scheme passes straight through.
                mUrl = decorateHttp(url);
                new Uri(mUrl);
            }
            catch (UriFormatException e)
            {
                throw new LoginException(1, string.Format("The url '{0}' is invalid!", mUrl), e);
            }
        }

        /// <summary>
        /// A new Uri is parsed on every read.
        /// </summary>
        public Uri Url => new Uri(mUrl);

        public HttpURLConnection getValidateConnection()
        {
            try
            {
                // No request body; of these getters only the password reset call passes content.
                return new HttpURLConnection(null, mUrl + VALIDATE_REST_PATH);
            }
            catch (Exception e)
            {
                throw new LoginException(1, URL_ERROR_MESSSAGE, e);
            }
        }

        public HttpURLConnection getModesURLConnection()
        {
            try
            {
                return new HttpURLConnection(null, mUrl + LOGIN_REST_PATH);
            }
            catch (Exception e)
            {
                throw new LoginException(1, URL_ERROR_MESSSAGE, e);
            }
        }

        public HttpURLConnection getIWSLoginURLConnection()
        {
            try
            {
                return new HttpURLConnection(null, mUrl + LOGIN_REST_PATH_IWS);
            }
            catch (Exception e)
            {
                throw new LoginException(1, URL_ERROR_MESSSAGE, e);
            }
        }

        public HttpURLConnection getAssignmentInfoConnection()
        {
            try
            {
                return new HttpURLConnection(null, mUrl + ASSIGNMENT_REST_PATH);
            }
            catch (Exception e)
            {
                throw new LoginException(1, URL_ERROR_MESSSAGE, e);
            }
        }

        public HttpURLConnection getLogoutConnection()
        {
            try
            {
                return new HttpURLConnection(null, mUrl + LOGOUT_REST_PATH);
            }
            catch (Exception e)
            {
                throw new LoginException(1, URL_ERROR_MESSSAGE, e);
            }
        }

        /// <param name="content"> Content to send. </param>
        /// <returns> A <see cref="HttpURLConnection"/>. </returns>
        public HttpURLConnection getPasswordReset(string content = null)
        {
            try
            {
                return new HttpURLConnection(content, mUrl + PASSWORD_RESET);
            }
            catch (Exception e)
            {
                // Unlike the other getters, a failure here is reported as a
                // PasswordResetException.
                throw new PasswordResetException(1, URL_ERROR_MESSSAGE, e);
            }
        }

        public override bool Equals(object obj)
        {
            // object.Equals here is reference equality; otherwise any IRestURL with an equal
            // parsed Url matches, since Uri's == operator compares values rather than references.
            if(base.Equals(obj))
            {
                return true;
            }
            IRestURL other = obj as IRestURL;
            return other != null && Url == other.Url;
        }

        public override int GetHashCode()
        {
            // The parsed Uri's hash, as Equals compares the parsed Uris.
            return Url.GetHashCode();
        }

        private string decorateHttp(string url)
        {
            int index = url.IndexOf(Uri.SchemeDelimiter);
            if(index > -1)
            {
                string protocol = url.Substring(0, index).ToLowerInvariant();
                if(protocol == "http" || protocol == "https")
                {
                    return url;
                }
                if(protocol == string.Empty)
                {
                    return "http" + url;
                }
                throw new LoginException(1, string.Format("The URL {0} has an inappropriate scheme.", url));
            }
            return "http://" + url;
        }
    }
}
