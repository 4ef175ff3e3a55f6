// Stand-in for the interoperability server that Selmenex.Commons signs in to, for this
// machine's tests and start. It serves, on loopback ports, from the state in its data file
// (server-data.json: users with passwords and roles, endpoints with agencies, incidents) and what
// the clients send:
// - the connection server (HTTP, JSON, under /cs/rest/...): sign-in, web session, logout and
//   password reset (ConnectionServer.cs);
// - the XML gateway (XML over TCP): challenge and handshake, the endpoint and incident directory,
//   keep-alive and disconnect (Gateway.cs);
// - the TIM service (HTTP PUT of JSON commands): talkgroups, their members, blocks (TimService.cs);
// - an FTPS server, vsftpd, for shared files (FtpServer.cs, FileMessages.cs).
// Start: InteropServer.exe [data file] [--cs-port N] [--gateway-port N] [--tim-port N] [--ftp-port N]; a port of
// 0 takes a free one. It prints the ports it listens on and runs until its input ends.
using System;
using System.IO;

namespace Selmenex.Stubs.InteropServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server-data.json");
            int? csPort = null, gatewayPort = null, timPort = null, ftpPort = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--cs-port": csPort = int.Parse(args[++i]); break;
                    case "--gateway-port": gatewayPort = int.Parse(args[++i]); break;
                    case "--tim-port": timPort = int.Parse(args[++i]); break;
                    case "--ftp-port": ftpPort = int.Parse(args[++i]); break;
                    default: dataFile = args[i]; break;
                }
            }
            ServerData data = ServerData.Load(dataFile);
            data.ConnectionServerPort = csPort ?? data.ConnectionServerPort;
            data.GatewayPort = gatewayPort ?? data.GatewayPort;
            data.TimPort = timPort ?? data.TimPort;
            data.FtpPort = ftpPort ?? data.FtpPort;

            using (var server = new InteropServer(data))
            {
                Console.WriteLine("connection server http://{0}:{1}, gateway {0}:{2}, TIM http://{0}:{3}, FTPS {0}:{4}", server.Address, server.ConnectionServer.Port, server.Gateway.Port, server.TimPort, server.Ftp.Port);
                while (Console.ReadLine() != null) { }
            }
            return 0;
        }
    }
}
