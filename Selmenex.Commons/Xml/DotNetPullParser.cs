/*
 * An IXmlParserFactory that hands out a new XmlPullParser on each call.
 */
using Selmenex.Commons.Xml.Parser;

namespace Selmenex.Commons.Xml
{
    public class DotNetPullParser: IXmlParserFactory
    {
        public XmlPullParser getPullParser()
        {
            return new XmlPullParser();
        }
    }
}
