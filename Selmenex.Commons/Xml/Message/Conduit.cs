/*
 * Value holding Name, Type and Flow strings, converted to and from a Conduit element that carries
 * all three as attributes. The string and XElement constructors both go through FromXml. Equals,
 * GetHashCode and ToString use the same three strings.
 */
using System;
using System.Xml.Linq;

namespace Selmenex.Commons.Xml.Message
{
    public class Conduit
    {
        public Conduit()
        { }

        /// <summary>
        /// XElement.Parse throws on malformed XML before any property is set.
        /// </summary>
        public Conduit(String xml)
            : this(XElement.Parse(xml)) { }

        public Conduit(XElement xml)
        {
            FromXml(xml);
        }

        public String Name { get; set; }

        public String Type { get; set; }

        public String Flow { get; set; }

        /// <summary>
        /// All three properties must be non-null here, because the XAttribute constructor throws on
        /// a null value.
        /// </summary>
        public XElement ToXml()
        {
            return new XElement("Conduit",
                new XAttribute("Name", Name),
                new XAttribute("Type", Type),
                new XAttribute("Flow", Flow)
            );
        }

        /// <summary>
        /// Only attributes are read, matched by local name. The element's own name and any other
        /// attributes are ignored. Properties whose attribute is absent keep their current values.
        /// </summary>
        public void FromXml(XElement e)
        {
            foreach (var attribute in e.Attributes())
            {
                switch (attribute.Name.LocalName)
                {
                    case "Name":
                        Name = (String)attribute;
                        break;

                    case "Type":
                        Type = (String)attribute;
                        break;

                    case "Flow":
                        Flow = (String)attribute;
                        break;
                }
            }
        }

        public override Boolean Equals(Object o)
        {
            if (this == o) return true;

            var conduit = o as Conduit;

            if (conduit == null) return false;

            if (!String.Equals(Name, conduit.Name)) return false;

            if (!String.Equals(Type, conduit.Type)) return false;

            return String.Equals(Flow, conduit.Flow);
        }

        public override Int32 GetHashCode()
        {
            int result = (Name != null ? Name.GetHashCode() : 0);
            result = 31 * result + (Type != null ? Type.GetHashCode() : 0);
            result = 31 * result + (Flow != null ? Flow.GetHashCode() : 0);

            return result;
        }

        public override String ToString()
        {
            return "Conduit{name='" + Name + "', type='" + Type + "', flow='" + Flow + "'}";
        }
    }
}
