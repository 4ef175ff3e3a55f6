/*
 * Message holding Username, CallSign, RequestedCapabilities and ApiVersion strings plus an Options
 * object, mapped by XmlSerializer under a Connect root. Equals compares the strings with ==, which
 * is ordinal and null-safe. It hands Options to that type's own Equals, so this message's hash
 * stays consistent only if Options keeps its Equals and GetHashCode consistent.
 */
using Selmenex.Commons.Xml.Marshall;
using System;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message
{
    [XmlRoot]
    public class Connect : IMessage, IEpswMarshallable
    {
        public String Username { get; set; }


        public String CallSign { get; set; }


        public String RequestedCapabilities { get; set; }


        public Options Options { get; set; }


        public String ApiVersion { get; set; }

        public override Boolean Equals(Object o)
        {
            if (this == o) return true;

            var that = o as Connect;

            if(that == null) return false;

            if (Username != that.Username) return false;

            if (CallSign != that.CallSign) return false;

            if (RequestedCapabilities != that.RequestedCapabilities) return false;

            // A null Options matches only a null Options. When this side is set, Options.Equals
            // receives the other side even if that side is null.
            if (Options != null ? !Options.Equals(that.Options) : that.Options != null) return false;

            return ApiVersion == that.ApiVersion;
        }

        public override Int32 GetHashCode()
        {
            int result = (Username != null ? Username.GetHashCode() : 0);
            result = 31 * result + (CallSign != null ? CallSign.GetHashCode() : 0);
            result = 31 * result + (RequestedCapabilities != null ? RequestedCapabilities.GetHashCode() : 0);
            result = 31 * result + (Options != null ? Options.GetHashCode() : 0);
            result = 31 * result + (ApiVersion != null ? ApiVersion.GetHashCode() : 0);

            return result;
        }

        public override String ToString()
        {
            return "Connect{mUsername='" + Username + "', mCallSign='" + CallSign + "', mRequestedCapabilities='" + RequestedCapabilities + "', mOptions=" + Options + ", mApiVersion='" + ApiVersion + "'}";
        }

        public MessageType getMessageType()
        {
            return MessageType.Connect;
        }
    }
}
