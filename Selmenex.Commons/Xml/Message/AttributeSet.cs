/*
 * Holds string key/value attributes in a private dictionary and reports itself as an Attr message.
 * addAttribute overwrites an existing key and returns the set for chaining. getAttribute returns
 * null for a missing key. Equals, GetHashCode and ToString all walk the dictionary in its
 * enumeration order, so equality depends on that order as well as on the pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Selmenex.Commons.Xml.Message
{
    public class AttributeSet : IMessage
    {
        public static readonly String ATTR_DND = "DnD";

        public static readonly String ATTR_GEO_COORDS = "GeoCoords";

        private Dictionary<String, String> attributes;

        public AttributeSet()
        {
            attributes = new Dictionary<String, String>();
        }

        public AttributeSet addAttribute(String attrKey, String attrValue)
        {
            attributes[attrKey] = attrValue;
            return this;
        }

        public String getAttribute(String attrKey)
        {
            // A missing key leaves attrValue at its default, so null comes back. A stored null
            // value looks the same to callers.
            attributes.TryGetValue(attrKey, out var attrValue);
            return attrValue;
        }

        public Int32 getAttributeCount()
        {
            return attributes.Count;
        }

        public MessageType getMessageType()
        {
            return MessageType.Attr;
        }

        public override Boolean Equals(Object o)
        {
            if (this == o) return true;

            var that = o as AttributeSet;

            if (that is null) return false;

            if (attributes != null)
                return that.attributes != null && attributes.SequenceEqual(that.attributes);

            return that.attributes == null;
        }

        public override Int32 GetHashCode()
        {
            int result = 0;

            foreach(var e in attributes)
            {
                result = 31 * result + e.Key.GetHashCode();
                result = 31 * result + e.Value.GetHashCode();
            }

            return result;
        }

        public override String ToString()
        {
            var sb = new StringBuilder("AttributeSet{");

            foreach(var e in attributes)
            {
                // The builder ends in the opening brace only before the first pair, so pairs a=1
                // and b=2 give AttributeSet{a=1,b=2}.
                if (sb[sb.Length - 1] != '{')
                    sb.Append(',');

                sb.AppendFormat("{0}={1}", e.Key, e.Value);
            }

            sb.Append('}');

            return sb.ToString();
        }

    }
}
