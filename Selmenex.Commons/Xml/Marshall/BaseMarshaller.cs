/*
 * Turns a message object into a framed text packet. XmlSerializer writes the object as XML, and
 * StripExtraXml drops namespace-qualified attributes from the root element. The result is wrapped
 * between the Suffix and Postfix supplied by a subclass. addContentLength then prefixes an
 * MLAPI/1.0 line, a Content-Length line and a blank line. Any failure during serialization or
 * stripping is rethrown as MarshallException.
 */
using Selmenex.Commons.Xml.Message.Client;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Marshall
{
	public abstract class BaseMarshaller : IEpswMarshaller
	{
	    protected abstract string Postfix { get; }

	    protected abstract string Suffix { get; }

	    public string marshall(IEpswMarshallable message)
	    {
		    string buffer = string.Empty;
	        try
	        {
	            XmlSerializer serializer = new XmlSerializer(message.GetType());
	            StringWriter writer = new StringWriter();

	            serializer.Serialize(writer, message);
	            buffer = writer.GetStringBuilder().ToString();
				buffer = StripExtraXml(buffer);
	        }
	        catch (Exception e)
	        {
	            throw new MarshallException(e);
			}
	        // Suffix goes before the XML and Postfix after it, for example "<Message>" and
	        // "</Message>" in MessageMarshaller.
	        return addContentLength(Suffix + buffer + Postfix);
        }

	    /// <summary>
	    /// The length counts UTF-8 bytes, not characters: "&lt;Message&gt;é&lt;/Message&gt;" is 20
	    /// characters but gives "Content-Length: 21". If encoding throws EncoderFallbackException,
	    /// the character count is used instead.
	    /// </summary>
	    protected string addContentLength(string message)
	    {
	        try
	        {
	            return "MLAPI/1.0\r\n" + "Content-Length: " + Encoding.UTF8.GetBytes(message).Length + "\r\n\r\n" +
	                   message;
            }
	        catch (EncoderFallbackException)
	        {
	            return "MLAPI/1.0\r\n" + "Content-Length: " + message.Length + "\r\n\r\n" + message;
	        }
        }

		/* Remove all extra xml namespaces that .net adds when marshalling */
		private string StripExtraXml(string buffer)
		{
			// Only the document's top-level nodes are examined, so attributes are removed from the
			// root element alone, and nested elements keep theirs. Prefixed declarations such as
			// xmlns:xsi belong to the xmlns namespace and are removed. Nodes and attributes are
			// gathered first and removed afterwards, because removing them inside the foreach
			// would change the collections being enumerated.
			LoadOptions opts = LoadOptions.None;
			XDocument doc = XDocument.Parse(buffer, opts);

			var attrsToRemove = new List<XAttribute>();
			var nodesToRemove = new List<XNode>();

			foreach (XNode node in doc.Nodes())
			{
				switch (node.NodeType)
				{
					case XmlNodeType.ProcessingInstruction:
					case XmlNodeType.DocumentType:
					case XmlNodeType.XmlDeclaration:
						nodesToRemove.Add(node);
						break;

					case XmlNodeType.Element:
						foreach (XAttribute attribute in ((XElement)node).Attributes())
						{
							if (!string.IsNullOrEmpty(attribute.Name.Namespace.NamespaceName))
							{
								attrsToRemove.Add(attribute);
							}
						}
						break;
				}
			}

			foreach (XNode node in nodesToRemove)
			{
				node.Remove();
			}

			foreach (XAttribute attr in attrsToRemove)
			{
				attr.Remove();
			}

			// Written without indentation or line breaks.
			return doc.ToString(SaveOptions.DisableFormatting);
		}

	}
}
