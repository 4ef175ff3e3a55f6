/*
 * Contract for a listener that supplies an IMessageFilter, receives XmlEventMessage objects, and
 * is told a shutdown reason as a String.
 */
using System;

namespace Selmenex.Commons.Xml
{
    public interface IXmlMessageEventListener
    {
        IMessageFilter Filter();
        void OnMessage(XmlEventMessage message);
        void Shutdown(String reason);
    }
}
