/*
 * Contract that builds an IMessage from an XmlPullParser the caller passes in.
 */
using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Xml.Parser.Readers
{
    public interface IReader
    {
        IMessage Read(XmlPullParser parser);
    }
}
