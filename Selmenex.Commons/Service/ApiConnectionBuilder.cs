/*
 * Collects a message handler and connection info through write-only properties, then passes both
 * into a new ApiConnectionImpl returned as IApiConnection.
 */
using Selmenex.Commons.Xml;

namespace Selmenex.Commons.Service {
    public class ApiConnectionBuilder {
        public IMessageHandler MessageHandler { private get; set; }
        public ConnectionInfo ConnectionInfo { private get; set; }

        public IApiConnection createApiConnectionImpl() {
            return new ApiConnectionImpl(MessageHandler, ConnectionInfo);
        }
    }
}
