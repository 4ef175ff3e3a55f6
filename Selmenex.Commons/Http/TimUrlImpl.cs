/*
 * Holds the TIM endpoint address without checking it and creates a connection carrying the given
 * request body for it. An ArgumentNullException from that creation becomes a ServiceException, and
 * other exceptions pass through.
 */
using System;

using Selmenex.Commons.Service;
using Selmenex.Commons.Util;

namespace Selmenex.Commons.Http
{
    internal class TimUrlImpl : ITimUrl
    {
        private string mUrl;

        public TimUrlImpl(string url)
        {
            mUrl = url;
        }

        public HttpURLConnection getTimConnection(string requestContent)
        {
            try
            {
                return new HttpURLConnection(requestContent, mUrl);
            }
            catch (ArgumentNullException e)
            {
                throw new ServiceException("Invalid (null) TimURL:" + mUrl, e);
            }
        }
    }

}
