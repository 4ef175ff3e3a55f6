using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Xml;

namespace Selmenex.Commons.Xml
{
    /// <summary>
    /// Parsing failures reach callers as this type: parse wraps every exception in it, and Require
    /// throws it for a wrong node type or name. It is an XmlException, so the readers' catch of
    /// XmlException turns it into a ServiceException as it does the framework's parse errors.
    /// </summary>
    [Serializable]
    public class XMLException : XmlException
    {
        /// <summary> 
        /// Initializes a new instance of the 
        /// XMLException class. 
        /// </summary> 
        public XMLException() : base() { }

        /// <summary> 
        /// Initializes a new instance of the XMLException 
        /// class using the specified error message. 
        /// </summary> 
        /// <param name="message">The message that describes the error.</param> 
        public XMLException(string message)
            : base(message) { }

        /// <summary> 
        /// Initializes a new instance of the XMLException 
        /// class using the specified error message and a reference to the inner exception that is the cause of this exception. 
        /// </summary> 
        /// <param name="message">The error message.</param> 
        /// <param name="cause">The inner exception</param> 
        public XMLException(string message, Exception cause)
            : base(message, cause) { }

        /// <summary> 
        /// Initializes a new instance of the XMLException 
        /// class using a reference to the inner exception that is the cause of this exception. 
        /// </summary> 
        /// <param name="cause">The inner exception</param> 
        public XMLException(Exception cause)
            : base(null, cause) { }

        /// <summary>
        /// Rebuilds the exception from SerializationInfo, which [Serializable] exceptions need so
        /// they can be deserialized.
        /// </summary>
        public XMLException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
