// Part of the interoperability server stand-in (see Program.cs): its parts on their ports, over
// one state.
using System;
using System.Linq;
using System.Net;

namespace Selmenex.Stubs.InteropServer
{
    public class InteropServer : IDisposable
    {
        public readonly ServerData Data;
        public readonly IPAddress Address;
        public readonly Gateway Gateway;
        public readonly ConnectionServer ConnectionServer;
        public readonly TimService Tim;
        public readonly FtpServer Ftp;

        public InteropServer(ServerData data)
        {
            Data = data;
            Address = IPAddress.Parse(data.Address);
            Ftp = new FtpServer(Address, data.FtpPort, data.Users.Select(u => u.Name));
            Gateway = new Gateway(this, Address, data.GatewayPort);
            Tim = new TimService(this, Address, data.TimPort);
            ConnectionServer = new ConnectionServer(this, Address, data.ConnectionServerPort);
        }

        public int TimPort => Tim.Port;

        /// <summary>
        /// The address a client signs in at, "ip:port" of the connection server.
        /// </summary>
        public string LoginAddress => Address + ":" + ConnectionServer.Port;

        public void Dispose()
        {
            ConnectionServer.Dispose();
            Tim.Dispose();
            Gateway.Dispose();
            Ftp.Dispose();
        }
    }
}
