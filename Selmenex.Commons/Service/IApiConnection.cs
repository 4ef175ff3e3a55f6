/*
 * Both an IObserver<IMessage>, so it takes messages through OnNext, OnError and OnCompleted, and a
 * sending side: connect takes an IApiSocket, sendMessage takes a raw string, and XML event
 * listeners are registered and removed here.
 */
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;
using System;

namespace Selmenex.Commons.Service {
  public interface IApiConnection : IObserver<IMessage> {
    void connect(IApiSocket apiSocket);
    void disconnect(String reason);

    void sendMessage(string message);
    void register(IXmlMessageEventListener listener);
    bool removeListener(IXmlMessageEventListener listener);
    TimConnection getTimConnection();
    void cleanupRunningThread();
  }
}
