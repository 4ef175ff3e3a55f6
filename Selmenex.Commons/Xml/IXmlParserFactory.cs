/*
 * Contract whose single method returns an XmlPullParser to the caller.
 */
using Selmenex.Commons.Xml.Parser;

namespace Selmenex.Commons.Xml
{
    public interface IXmlParserFactory
    {
        XmlPullParser getPullParser();
    }
}
