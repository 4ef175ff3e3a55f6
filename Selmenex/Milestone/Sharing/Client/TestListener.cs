/*
 * Implements IXmlMessageEventListener around one BasicMessageFilter created with each instance and
 * returned by Filter; it keeps the ShareSidePanelPlugin passed to its constructor.
 */
using System.Diagnostics.CodeAnalysis;
using Selmenex.Commons.Xml;

namespace Selmenex.Milestone.Sharing.Client
{
    /// <summary>
    /// Handles the Basic XML messages
    /// </summary>
    public class TestListener : IXmlMessageEventListener
    {
        [SuppressMessage("Microsoft.Performance", "CA1823", Justification = "Needed to take future actions.")]
        private ShareSidePanelPlugin hub;

        BasicMessageFilter basicFilter = new BasicMessageFilter();

        public TestListener(ShareSidePanelPlugin hub)
            : base()
        {
            this.hub = hub;
        }

        /// <summary>
        /// The same filter object comes back on every call, so callers share one filter per
        /// listener.
        /// </summary>
        public IMessageFilter Filter()
        {
            return basicFilter;
        }

        public void OnMessage(XmlEventMessage message)
        {

        }

        public void Shutdown(string reason)
        {
        }

    }
}
