/*
 * Creates a Socket from an address family, an IP address string or an IPAddress.
 */
using System.Net;
using System.Net.Sockets;

namespace Selmenex.Commons.Service {
  public interface IClientSocketFactory {
    Socket createSocket(AddressFamily family);
    Socket createSocket(string ipAddress);
    Socket createSocket(IPAddress address);
  }
}
