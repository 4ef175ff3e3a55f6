/*
 * Status message holding IncidentNetId, EndpointId and Conduit strings, nullable Tx and Rx flags,
 * and several local-only strings. Only IncidentNetId, EndpointId, Conduit, TxEnable and RxEnable
 * cross the XML. The custom ReadXml and WriteXml handle just those five, and the XmlIgnore marks
 * on the rest agree with that. The string setters turn text into the flags and return this for
 * chaining. Equals and GetHashCode cover all eleven properties, so an object read back from XML
 * compares unequal to its source whenever any local-only property was set there.
 */
using Selmenex.Commons.Xml.Marshall;
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message
{
    [XmlRoot]
    public class ConduitFlowStatus : IMessage, IEpswMarshallable, IXmlSerializable
    {
        public String IncidentNetId { get; set; }


        public String EndpointId { get; set; }


        public String Conduit { get; set; }


        /// <summary>
        /// Nullable so that "not given" differs from false; WriteXml leaves a null flag out
        /// entirely.
        /// </summary>
        public Boolean? TxEnable { get; set; }


        [XmlIgnore]
        public Boolean? TxActive { get; set; }


        public Boolean? RxEnable { get; set; }


        [XmlIgnore]
        public Boolean? RxActive { get; set; }


        [XmlIgnore]
        public String FlowState { get; set; }


        [XmlIgnore]
        public String Name { get; set; }


        [XmlIgnore]
        public String Flow { get; set; }


        [XmlIgnore]
        public String Type { get; set; }

        /// <summary>
        /// Boolean.TryParse ignores case and surrounding whitespace, so "TRUE" gives true. Any
        /// other text, null included, fails and leaves false. These four setters therefore never
        /// store null.
        /// </summary>
        public ConduitFlowStatus setRxEnable(String value)
        {
            Boolean.TryParse(value, out var boolRxEnable);
            RxEnable = boolRxEnable;

            return this;
        }

        public ConduitFlowStatus setRxActive(String rxActive)
        {
            Boolean.TryParse(rxActive, out var boolRxActive);
            RxActive = boolRxActive;
            return this;
        }

        public ConduitFlowStatus setTxEnable(String txEnable)
        {
            Boolean.TryParse(txEnable, out var boolTxEnable);
            TxEnable = boolTxEnable;
            return this;
        }

        public ConduitFlowStatus setTxActive(String txActive)
        {
            Boolean.TryParse(txActive, out var boolTxActive);
            TxActive = boolTxActive;
            return this;
        }

        public override String ToString()
        {
            return "ConduitFlowStatus{IncidentNetId='" + IncidentNetId + "', EndpointId='" + EndpointId + "', Conduit='" + Conduit + "', TxEnable='" + TxEnable + "', TxActive='" + TxActive + "', RxEnable='" + RxEnable + "', RxActive='" + RxActive + "', FlowState='" + FlowState + "', Name='" + Name + "', Flow='" + Flow + "', Type='" + Type + "'}";
        }

        public override Boolean Equals(Object o)
        {
            if (this == o) return true;

            var that = o as ConduitFlowStatus;

            if (that == null) return false;

            if (!String.Equals(IncidentNetId, that.IncidentNetId)) return false;

            if (!String.Equals(EndpointId, that.EndpointId)) return false;

            if (!String.Equals(Conduit, that.Conduit)) return false;

            // Static Object.Equals on boxed nullables treats two nulls as equal, and null never
            // equals false.
            if (!Equals(TxEnable, that.TxEnable)) return false;

            if (!Equals(TxActive, that.TxActive)) return false;

            if (!Equals(RxEnable, that.RxEnable)) return false;

            if (!Equals(RxActive, that.RxActive)) return false;

            if (!String.Equals(Flow, that.Flow)) return false;

            if (!String.Equals(Name, that.Name)) return false;

            if (!String.Equals(FlowState, that.FlowState)) return false;

            return String.Equals(Type, that.Type);
        }
        public override Int32 GetHashCode()
        {
            int result = (IncidentNetId != null ? IncidentNetId.GetHashCode() : 0);
            result = 31 * result + (EndpointId != null ? EndpointId.GetHashCode() : 0);
            result = 31 * result + (Conduit != null ? Conduit.GetHashCode() : 0);
            // A nullable bool hashes as the bool's own hash, 1 for true and 0 for false, while
            // null is mapped to 0 here. False and null therefore contribute alike, although Equals
            // still tells them apart.
            result = 31 * result + (TxEnable != null ? TxEnable.GetHashCode() : 0);
            result = 31 * result + (TxActive != null ? TxActive.GetHashCode() : 0);
            result = 31 * result + (RxEnable != null ? RxEnable.GetHashCode() : 0);
            result = 31 * result + (RxActive != null ? RxActive.GetHashCode() : 0);
            result = 31 * result + (FlowState != null ? FlowState.GetHashCode() : 0);
            result = 31 * result + (Name != null ? Name.GetHashCode() : 0);
            result = 31 * result + (Flow != null ? Flow.GetHashCode() : 0);
            result = 31 * result + (Type != null ? Type.GetHashCode() : 0);

            return result;
        }

        public MessageType getMessageType()
        {
            return MessageType.ConduitFlowStatus;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// XNode.ReadFrom consumes the whole current element, end tag included, and leaves the
        /// reader after it, as the serializer expects. Direct children are matched by local name,
        /// so namespaces are ignored. Unknown children and deeper levels are skipped, and
        /// properties whose element is absent keep their prior values.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Skips whitespace, comments and similar nodes so that the cast below sees an element
            // node.
            reader.MoveToContent();

            var element = (XElement)XNode.ReadFrom(reader);

            foreach (var child in element.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "IncidentNetId":
                        IncidentNetId = child.Value;
                        break;

                    case "EndpointId":
                        EndpointId = child.Value;
                        break;

                    case "Conduit":
                        Conduit = child.Value;
                        break;

                    case "TxEnable":
                        // The flags go through the string setters, so any text other than true or
                        // false reads as false rather than failing.
                        setTxEnable(child.Value);
                        break;

                    case "RxEnable":
                        setRxEnable(child.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes child elements only, because the serializer has already opened this object's
        /// wrapper element. Empty strings are omitted, the same as nulls.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (!String.IsNullOrEmpty(IncidentNetId))
                writer.WriteElementString("IncidentNetId", IncidentNetId);

            if (!String.IsNullOrEmpty(EndpointId))
                writer.WriteElementString("EndpointId", EndpointId);

            if (!String.IsNullOrEmpty(Conduit))
                writer.WriteElementString("Conduit", Conduit);

            // Written in lowercase, the xsd:boolean form, which Boolean.TryParse in ReadXml reads
            // back.
            if (TxEnable != null)
                writer.WriteElementString("TxEnable", TxEnable.Value ? "true" : "false");

            if (RxEnable != null)
                writer.WriteElementString("RxEnable", RxEnable.Value ? "true" : "false");
        }
    }
}
