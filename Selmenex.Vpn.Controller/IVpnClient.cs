using System.Net;
namespace Selmenex.Vpn.Controller 
{
	/// <summary>
	/// Public entry point for controlling the VPN client process.
	/// </summary>
	public interface IVpnClient
	{

		/// <summary>
		/// Connect to VPN using the settings specified.
		/// </summary>
		/// <param name="vpnConnectionSettings"></param>
		/// <returns></returns>
		bool connect(VpnConnectionSettings vpnConnectionSettings);

		/// <summary>
		/// Connect to VPN using the settings and automatically retrying during
		/// the timeout period, or return false after the timeout if a VPN connection
		/// could not be established.
		/// </summary>
		/// <param name="vpnConnectionSettings">VPN login information</param>
		/// <param name="timeout">VPN connection timeout period, in seconds</param>
		/// <returns></returns>
		bool connect(VpnConnectionSettings vpnConnectionSettings, int timeout);

		void disconnect();

		VpnStatus getStatus();

		/// <summary>
		/// Returns the path where the VPN exectuable is expected to be.
		/// </summary>
		/// <returns>VPN executable file system path.</returns>
		string getExecutablePath();

		/// <summary>
		/// Add an IVpnInfoListener to receive VPN status change and error notifications.
		/// </summary>
		/// <param name="vpnInfoListener"></param>
		void addVpnInfoListener(IVpnInfoListener vpnInfoListener);

        /// <summary>
        /// Remove an element from the IVpnInfoListener registry
        /// </summary>
        /// <param name="vpnInfoListener"></param>
        void removeVpnInfoListener(IVpnInfoListener vpnInfoListener);

        /// <summary>
        /// Return the client internal IP address used for IPv4 network connectivity once the VPN connection
        /// has been established.  This value is valid only after a vpnWasConnected() notification has been 
        /// received and only when the IPv4 protocol is enabled for this VPN connection.
        /// </summary>
        IPAddress ClientIPv4 { get; }

        /// <summary>
        /// Return the client internal IP address used for IPv6 network connectivity once the VPN connection
        /// has been established.  This value is valid only after a vpnWasConnected() notification has been 
        /// received and only when the IPv6 protocol is enabled for this VPN connection.
        /// </summary>
        IPAddress ClientIPv6 { get; }

        /// <summary>
        /// Return the raw IP address of the VPN server after a VPN connection has been 
        /// established.  This will be exactly equal to the VpnConnectionSettings.Url
        /// property specified when the VPN connection is established.
        /// </summary>
        IPAddress ServerIP { get; }

	}
}
