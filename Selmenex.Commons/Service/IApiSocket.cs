/*
 * A runnable socket with a settable handler and connection info, running and writable flags, its
 * local IPAddress, a send that returns a bool, and stop.
 */
using System;
using System.Net;

namespace Selmenex.Commons.Service {
  public interface IApiSocket : IRunnable {
    IMessageHandler MsgHandler { get; set; }
    ConnectionInfo Info { get; set; }
    bool Running { get; }
    bool Writable { get; }
    IPAddress LocalAddress { get; }
    bool sendMessage(String message);
    void stop();
  }
}
