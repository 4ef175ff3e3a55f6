/*
 * Reads the DTMF digits message into a SendDtmfDigits object holding the endpoint id, incident net
 * id and tone sequence as text. The required tag comes from the MessageType member SendDTMFDigits,
 * whose spelling differs from this reader's class name. Unknown children are skipped, and XML or
 * IO errors are wrapped in ServiceException.
 */
using System.Xml;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    using Service;
    using Message;

    public class SendDtmfDigitReader : IReader
    {
        /// <summary>
		/// Parses data of type <see cref="SendDtmfDigits"/>. 
		/// </summary>
		/// <param name="parser"> XML parser. </param>
		/// <returns> Instance of <see cref="SendDtmfDigits"/>. </returns>
        public IMessage Read(XmlPullParser parser)
        {
            SendDtmfDigits dtmfDigits = new SendDtmfDigits();

            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, MessageType.SendDTMFDigits.ToString());

                while (parser.NextTag() != XmlPullParser.NodeType.EndTag)
                {
                    string name = parser.GetName();

                    // Lower-case literals still match elements such as EndpointId or
                    // IncidentNetId, because the comparison ignores case.
                    if ("endpointId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        dtmfDigits.EndpointId = Parser.ReadText(parser);
                    }
                    else if ("incidentNetId".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        dtmfDigits.IncidentNetId = Parser.ReadText(parser);
                    }
                    else if ("ToneSequence".Equals(name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // The tone sequence is stored exactly as read, with no check of its
                        // characters.
                        dtmfDigits.ToneSequence = Parser.ReadText(parser);
                    }
                    else
                    {
                        Parser.Skip(parser);
                    }
                }

                parser.Require(XmlPullParser.NodeType.EndTag, MessageType.SendDTMFDigits.ToString());
            }
            catch (XmlException e)
            {
                throw new ServiceException(e);
            }
            catch (System.IO.IOException e)
            {
                throw new ServiceException(e);
            }

            return dtmfDigits;
        }
    }
}
