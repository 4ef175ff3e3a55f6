/*
 * Sends JSON commands to the TIM endpoint over HTTP and unpacks the reply envelope.
 * createJSONRequestString builds the body, and put sends it through httpRequest. retrieveBody then
 * checks the result code and returns the RES_PARAM payload or throws a TimFailure. Transport
 * problems surface as ServiceException.
 */
using System;
using System.Net;

using Newtonsoft.Json.Linq;

using Selmenex.Commons.Service;
using Selmenex.Commons.Session;
using Selmenex.Commons.Util;
using Newtonsoft.Json;

namespace Selmenex.Commons.Http
{
    internal class TimClientImpl : IHttpJson
    {
        public static readonly string REQUEST_ARG = "ARG";

        public static readonly string REQUEST_COMMAND = "COMMAND";

        private ITimUrl mTimUrlEndpoint;
        private int mConnectionTimeout;

        public TimClientImpl(ITimUrl timUrlEndpoint, int connectionTimeout)
        {
            mTimUrlEndpoint = timUrlEndpoint;
            mConnectionTimeout = connectionTimeout;
        }

        public string createJSONRequestString(string command, JObject argument)
        {
            // e.g. command "x" with argument {"a":1} gives {"COMMAND":"x","ARG":{"a":1}}; a null
            // argument leaves ARG out.
            JObject mo = new JObject();
            try
            {
                mo[REQUEST_COMMAND]=  command;
                if (argument != null) 
                {
                    mo[REQUEST_ARG] = argument;
                }
            }
            catch (JsonException e)
            {
                throw new ServiceException(e);
            }
            return mo.ToString(Formatting.None);
        }

        public object put(string body)
        {
            return retrieveBody(httpRequest(mTimUrlEndpoint, body, "PUT"));
        }

        protected object retrieveBody(string body)
        {
            try
            {
                JObject jsonObject = JObject.Parse(body);
                JToken temp;
                // A reply without RES_CODE keeps 590, which is below 1000 and so fails; only codes
                // of 1000 and up count as success.
                int code = 590;
                JToken param = null;
                string description = string.Empty;
                if (jsonObject.TryGetValue("RES_CODE", out temp))
                {
                    code = temp.Value<int>();
                }
                if (jsonObject.TryGetValue("RES_TXT", out temp))
                {
                    description = temp.Value<string>();
                }
                // A missing RES_PARAM leaves param null, which is returned as is on success.
                jsonObject.TryGetValue("RES_PARAM", out param);
                if (code < 1000)
                {
                    throw new TimFailure("Tim error occurred", code, description);
                }
                return param;
            }
            catch (JsonException)
            {
                // JSON that can't be parsed, such as an empty body, is reported as a TimFailure
                // with code 204.
                throw new TimFailure("Message body is empty ", 204, "Error reading response from Server");
            }
        }


        protected string httpRequest(ITimUrl timUrl, string body, string method)
        {
            string retBody = null;
            try
            {
                HttpURLConnection timConnection = timUrl.getTimConnection(body);
                timConnection.RequestMethod = method;
                timConnection.ContentType = "application/json";
                timConnection.Accept = "application/json";
                // The one timeout value is used both for getting the response and for reading or
                // writing the stream.
                timConnection.RequestResponseTimeout = mConnectionTimeout;
                timConnection.ReadWriteTimeout = mConnectionTimeout;

                retBody = timConnection.SendRequest();
                if (timConnection.ResponseCode != HttpStatusCode.OK)
                {
                    // This exception is caught by one of the handlers below and wrapped again in a
                    // ServiceException.
                    throw new ServiceException("Http return " + timConnection.ErrorResponse);
                }
            }
            catch (WebException e)
            {
                throw new ServiceException("Unable to connect to the server", e);
            }
            catch (Exception e)
            {
                throw new ServiceException(e);
            }
            return retBody;
        }
    }
}
