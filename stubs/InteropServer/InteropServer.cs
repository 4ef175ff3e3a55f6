// Part of the interoperability server stand-in (see Program.cs): its parts on their ports, over
// one state.
using System;
using System.Net;

namespace Selmenex.Stubs.InteropServer
{
    public class InteropServer : IDisposable
    {
        public readonly ServerData Data;
        public readonly IPAddress Address;
        public readonly Gateway Gateway;
        public readonly ConnectionServer ConnectionServer;

        public InteropServer(ServerData data)
        {
            Data = data;
            Address = IPAddress.Parse(data.Address);
            Gateway = new Gateway(this, Address, data.GatewayPort);
            ConnectionServer = new ConnectionServer(this, Address, data.ConnectionServerPort);
        }

        public int TimPort => Data.TimPort;

        /// <summary>
        /// The address a client signs in at, "ip:port" of the connection server.
        /// </summary>
        public string LoginAddress => Address + ":" + ConnectionServer.Port;

        public void Dispose()
        {
            ConnectionServer.Dispose();
            Gateway.Dispose();
        }
    }
}
