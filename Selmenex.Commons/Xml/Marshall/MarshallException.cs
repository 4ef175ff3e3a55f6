/*
 * A ServiceException subtype whose constructors forward a message, a cause, or both to the base
 * class.
 */
using Selmenex.Commons.Service;
using System;

namespace Selmenex.Commons.Xml.Marshall
{
    [Serializable]
    public class MarshallException : ServiceException
    {
        public MarshallException(String message) : base(message) {}
        public MarshallException(String message, Exception cause) : base(message, cause) { }
        /// <summary>
        /// The cause-only form passes a null message to the base.
        /// </summary>
        public MarshallException(Exception cause) : base(null, cause) { }
    }
}
