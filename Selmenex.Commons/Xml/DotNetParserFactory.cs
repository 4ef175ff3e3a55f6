/*
 * Provides one shared IXmlParserFactory, built by createClass from the DotNetPullParser type name.
 * The nested holder's static readonly field is initialised once by the runtime, so every caller
 * gets the same object.
 */
namespace Selmenex.Commons.Xml
{
    public class DotNetParserFactory : BaseFactory
    {	
        private const string DOTNET_IMPL = "Selmenex.Commons.Xml.DotNetPullParser";

        private static class SingletonHolder
        {
            internal static readonly IXmlParserFactory INSTANCE = (IXmlParserFactory)createClass(DOTNET_IMPL);
        }

        public static IXmlParserFactory getInstance() {
            return SingletonHolder.INSTANCE;
        }
    }
}
