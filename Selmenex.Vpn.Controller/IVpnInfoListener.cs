namespace Selmenex.Vpn.Controller 
{
	/// <summary>
	/// Callbacks that the client makes to report status and errors.
	/// </summary>
	public interface IVpnInfoListener
	{
		/// <summary>
		/// Provides notification that the status of the VPN client has changed,
		/// when that occurs.
		/// </summary>
		/// <param name="vpnStatus"></param>
		void OnVpnStatusChange(VpnStatus vpnStatus);

		/// <summary>
		/// Provides notification when an error occurs in establishing a VPN connection.
		/// </summary>
		/// <param name="vpnError"></param>
		void OnVpnError(VpnError vpnError);
	}
}
