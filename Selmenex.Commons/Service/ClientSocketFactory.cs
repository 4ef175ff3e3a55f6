/*
 * Creates unconnected TCP stream sockets for IPv4 or IPv6: the string overload parses an address,
 * the IPAddress overload reads its family, and both funnel into the family overload, which alone
 * constructs the Socket.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Selmenex.Commons.Service
{
   /// <summary>
   /// This is the default client socket factory
   /// used to create Sockets for use with the client.
   /// </summary>
   public class ClientSocketFactory : IClientSocketFactory
   {
      // Documentation inherited from Selmenex.Commons.Service.IClientSocketFactory
      public Socket createSocket(AddressFamily family)
      {
         // Only the two IP families are accepted; any other family is rejected with
         // ServiceException.
         switch (family)
         {
            case AddressFamily.InterNetwork:
            case AddressFamily.InterNetworkV6:
               {
                  Socket result;
                  try
                  {
                     result = new Socket(family, SocketType.Stream, ProtocolType.Tcp);
                  }
                  catch (SocketException srvEx)
                  {
                     // Construction failures surface as ServiceException, matching the parse and
                     // family errors.
                     throw new ServiceException(srvEx);
                  }

                  return result;
               }
            default:
               {
                  throw new ServiceException(
                      "AddressFamily must be either InterNetwork or InterNetworkV6.");
               }
         }
      }

      // Documentation inherited from Selmenex.Commons.Service.IClientSocketFactory
      public Socket createSocket(String ipAddress)
      {
         IPAddress addr;
         try
         {
            addr = IPAddress.Parse(ipAddress);
         }
         catch (FormatException formatEx)
         {
            throw new ServiceException(
                "Failed to parse ipAddress.", formatEx);
         }
         return createSocket(addr);
      }

      // Documentation inherited from Selmenex.Commons.Service.IClientSocketFactory
      public Socket createSocket(IPAddress address)
      {
         if (address == null)
         {
            throw new ArgumentNullException("address");
         }
         return createSocket(address.AddressFamily);
      }

   }
}
