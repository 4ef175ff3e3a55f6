/*
 * Represents a named binary control with a string value and converts it to and from XML by two
 * separate routes. ToXElement and FromXElement build and read an element that carries Name and Val
 * as attributes. ReadXml and WriteXml let XmlSerializer use child elements under the BinaryCntrl
 * root instead. Equality and hashing depend on Name and Val only.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Selmenex.Commons.Xml;

namespace Selmenex.Commons.Data
{
    [XmlRoot(ElementName = "BinaryCntrl")]
    public class BinaryControl : IDevControl, Xml.Message.IMessage, IXmlSerializable
    {
        public DevControlType Type => DevControlType.BINARY_CONTROL;

        public BinaryControl() 
        {
        }

        public string Name { get; set; }

        public string Val { get; set; }

        public MessageType getMessageType()
        {
            return MessageType.BinaryCntrl;
        }

        public XElement ToXElement()
        {
            // XAttribute rejects a null value, so Name and Val must be set before this is called;
            // Type is written here but FromXElement does not read it back.
            return new XElement("BinaryControl", 
                new XAttribute("Name", Name), 
                new XAttribute("Val", Val), 
                new XAttribute("Type", Type));
        }

        public static BinaryControl FromXElement(XElement bc)
        {
            BinaryControl control = new BinaryControl();
            // Attributes other than Name and Val are ignored, and a missing one leaves its
            // property null.
            foreach(XAttribute attr in bc.Attributes())
            {
                switch(attr.Name.LocalName)
                {
                    case "Name":
                        control.Name = (string)attr;
                        break;
                    case "Val":
                        control.Val = (string)attr;
                        break;
                }
            }
            return control;
        }

        public override bool Equals(object o)
        {
            // Reference check first; otherwise two controls match when Name and Val are equal by
            // ordinal string comparison, with null matching only null.
            if (this == o) return true;

            if (!(o is BinaryControl)) return false;

            BinaryControl that = (BinaryControl)o;

            if (!string.Equals(Name, that.Name)) return false;
            return string.Equals(Val, that.Val);
        }

        public override int GetHashCode()
        {
            // Combines the two hashes as 31 * hash(Name) + hash(Val), with 0 for null, over the
            // same fields Equals compares.
            int result = Name != null ? Name.GetHashCode() : 0;
            result = 31 * result + (Val != null ? Val.GetHashCode() : 0);
            return result;
        }

        public override string ToString()
        {
            return "BinaryControl{Name='" + Name + "', Val='" + Val + "'}";
        }

        // Xml serializer interface

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Moves past the wrapper start element. An empty reader stops here, and an empty
            // wrapper is consumed whole.
            bool isEmpty = reader.IsEmptyElement;
            if (!reader.Read() || isEmpty) return;
            while (reader.IsStartElement())
            {
                if (!reader.IsEmptyElement)
                {
                    // Child elements are matched by name, so a later duplicate Name or Val
                    // overwrites an earlier one.
                    switch (reader.Name)
                    {
                        case "Name":
                            Name = reader.ReadElementContentAsString();
                            break;
                        case "Val":
                            Val = reader.ReadElementContentAsString();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                    continue;
                }
                // Empty elements are skipped one by one, as non-empty ones with an unknown name
                // are above.
                reader.ReadStartElement();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            // Null and empty values are left out, so a Val of "" is not written, and a fresh
            // instance that reads the output keeps Val null.
            if (!string.IsNullOrEmpty(Name))
            {
                writer.WriteElementString("Name", Name);
            }
            if (!string.IsNullOrEmpty(Val))
            {
                writer.WriteElementString("Val", Val);
            }
        }
    }
}
