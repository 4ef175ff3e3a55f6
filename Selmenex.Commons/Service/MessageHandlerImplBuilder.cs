namespace Selmenex.Commons.Service
{
    /// <summary>
    ///  Librarian object to create message handler instances.
    ///  Mainly exist so that an implementation with cleaner API will hide away the
    ///  larger number of params needed for MessageHander instances
    /// </summary>
    public class MessageHandlerImplBuilder
    {
        public IApiErrorListener Listener { get; set; }
        public IEPSession Session { get; set; }

        public MessageHandlerImpl createMessageHandlerImpl()
        {
            // The handler is built from whatever Listener and Session hold at call time; either
            // may still be null if not set first.
            return new MessageHandlerImpl(Listener,this.Session);
        }
    }
}
