using System.Net;
namespace Selmenex.Vpn.Controller.Process 
{
	/// <summary>
	/// Receives parsed CLI events. The parser calls these methods on its reading thread.
	/// </summary>
	public interface IVpnCliApiListener
	{
		/// <summary>
		/// Hook to capture the VPN CLI version, whenever it is announced.
		/// </summary>
		/// <param name="version"></param>
		void onVersionAnnounced(string version);

		void onLoginRequested();

		void onConnected();

		void onConnecting();

		void onDisconnected();

		void onReconnecting();

		void onDownloadingUpdate();

		void onPerformingUpdate();

		void onQuit();

		void onLoginFailed();

		/// <summary>
		/// Not raised by the output parser.
		/// </summary>
		void onQuitUnexpectedly();

		void onError(VpnError vpnError);

        /// <summary>
        /// VPN Client Address (IPv4)
        /// </summary>
        IPAddress ClientIPv4 { set; }

        /// <summary>
        /// VPN Client Address (IPv6)
        /// </summary>
        IPAddress ClientIPv6 { set; }

        /// <summary>
        /// VPN Server IP Address
        /// </summary>
        void OnServerIP(IPAddress addr);

    }
}
