/*
 * Conduit sent as a message. It inherits Conduit's Equals, which accepts any Conduit, so it equals
 * a plain Conduit with the same Name, Type and Flow.
 */
using Selmenex.Commons.Xml.Marshall;
using System;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message
{
    [XmlRoot]
    public class CreateGlobalConduit : Conduit, IMessage, IEpswMarshallable
    {
        public override String ToString()
        {
            return "CreateGlobalConduit{name='" + Name + "', type='" + Type + "', flow='" + Flow + "'}";
        }

        public MessageType getMessageType()
        {
            return MessageType.CreateGlobalConduit;
        }
    }
}
