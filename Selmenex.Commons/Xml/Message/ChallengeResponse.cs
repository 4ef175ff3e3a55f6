/*
 * Message carrying one Response string, marked for XmlSerializer as a root element named after the
 * class. Equals compares Response ordinally with null equal to null. GetHashCode returns its hash
 * or 0, so equal responses hash alike.
 */
using Selmenex.Commons.Xml.Marshall;
using System;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message
{
    [XmlRoot]
    public class ChallengeResponse : IMessage, IEpswMarshallable
    {
        public String Response { get; set; }

        public override String ToString()
        {
            return "ChallengeResponse{response='" + Response + "'}";
        }

        public override Boolean Equals(Object o)
        {
            if (this == o) return true;

            var that = o as ChallengeResponse;

            if (that == null) return false;

            return String.Equals(Response, that.Response);
        }

        public override Int32 GetHashCode()
        {
            return (Response != null ? Response.GetHashCode() : 0);
        }

        public MessageType getMessageType()
        {
            return MessageType.ChallengeResponse;
        }
    }
}
