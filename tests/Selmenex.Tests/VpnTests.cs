using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using Selmenex.Util;
using Selmenex.Vpn.Controller;
using Xunit;

namespace Selmenex.Tests
{
    /// <summary>
    /// Runs the controller against the VPN CLI stand-in (stubs/VpnCli), built beside the tests, whose
    /// vpncli.settings holds the gateway and account used here. A program names the CLI in its
    /// .config; Mono reads application settings from the entry program's .config (here the
    /// console runner's), so the tests set the value as that file would. They run one at a time
    /// with the plug-in's tests, whose VPN sign-in starts the same CLI.
    /// </summary>
    [Collection("Database")]
    public class VpnTests
    {
        public VpnTests()
        {
            var settings = (ApplicationSettingsBase)typeof(IVpnClient).Assembly
                .GetType("Selmenex.Vpn.Controller.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["WinCiscoExe86"] = "./vpncli.exe";
        }

        class Listener : IVpnInfoListener
        {
            public readonly List<VpnStatus> Statuses = new List<VpnStatus>();
            public readonly List<VpnError> Errors = new List<VpnError>();

            public void OnVpnStatusChange(VpnStatus vpnStatus) { lock (this) Statuses.Add(vpnStatus); }

            public void OnVpnError(VpnError vpnError) { lock (this) Errors.Add(vpnError); }
        }

        static bool CliRunning()
        {
            return Directory.GetDirectories("/proc").Any(dir =>
            {
                try { return File.ReadAllText(Path.Combine(dir, "cmdline")).Contains("vpncli.exe"); }
                catch (IOException) { return false; }
            });
        }

        [Fact]
        public void ConnectsThroughTheCliAndDisconnects()
        {
            IVpnClient client = VpnClientFactory.create(LogType.Trace);
            Assert.NotNull(client);
            var listener = new Listener();
            client.addVpnInfoListener(listener);

            Assert.True(client.connect(new VpnConnectionSettings("vpnuser", "vpnpass", "https://127.0.0.1/selmenex")));
            Assert.Equal(VpnStatus.CONNECTED, client.getStatus());
            Assert.Equal(IPAddress.Parse("127.0.0.2"), client.ClientIPv4);
            Assert.Equal(IPAddress.Parse("127.0.0.1"), client.ServerIP);
            Assert.True(CliRunning());
            Assert.Equal(new List<VpnStatus> { VpnStatus.CONNECTING, VpnStatus.CONNECTED }, listener.Statuses);

            client.disconnect();
            Assert.Equal(VpnStatus.DISCONNECTED, client.getStatus());
            Assert.Equal(VpnStatus.DISCONNECTED, listener.Statuses[listener.Statuses.Count - 1]);
            Assert.Empty(listener.Errors);
            Assert.False(CliRunning());
        }

        [Theory]
        [InlineData("wrong", "https://127.0.0.1/selmenex", VpnError.VPN_LOGIN_FAILED, 30000)]
        [InlineData("vpnpass", "https://127.0.0.9/selmenex", VpnError.VPN_NO_GATEWAY, 30000)]
        [InlineData("vpnpass", "https://127.0.0.1/selmenex", VpnError.VPN_CONNECTION_TIMEOUT, 0)]
        public void RefusedConnectionIsReported(string password, string url, VpnError expected, int timeout)
        {
            IVpnClient client = VpnClientFactory.create(LogType.Trace);
            var listener = new Listener();
            client.addVpnInfoListener(listener);

            Assert.False(client.connect(new VpnConnectionSettings("vpnuser", password, url), timeout));
            // The controller releases connect before it tells the listeners of the error.
            Assert.True(ServerStandIn.Eventually(() => { lock (listener) return listener.Errors.Contains(expected); }));
            Assert.NotEqual(VpnStatus.CONNECTED, client.getStatus());
            client.disconnect();
        }
    }
}
