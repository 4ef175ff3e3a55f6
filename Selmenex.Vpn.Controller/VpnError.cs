namespace Selmenex.Vpn.Controller 
{
	/// <summary>
	/// This class represents error conditions which can occur while connecting to the VPN. 
	/// Not intended to be comprehensive, this set of errors only captures typical and exception conditions.
	/// </summary>
	public enum VpnError
	{
		/// <summary>
		/// An error occured attempting to establish a VPN connection because another VPN connection has already been established.
		/// </summary>
		VPN_ALREADY_RUNNING,
		/// <summary>
		/// An error occured attempting to establish a VPN connection because the VPN service is not available.
		/// </summary>
		VPN_NOT_AVAILABLE,
		/// <summary>
		/// An error occurred attempting to establish a VPN connection.  Will try again.
		/// </summary>
		VPN_FAILED_TRY_AGAIN,
		/// <summary>
		/// An error occurred attempting to establish a VPN connection because the host could not be reached.
		/// </summary>
		VPN_NO_GATEWAY,
		/// <summary>
		/// An error occurred during login to the VPN.
		/// </summary>
		VPN_LOGIN_FAILED,
		/// <summary>
		/// A general error occurred.  This is a catchall for error conditions not explicitly captured by other enum values.
		/// </summary>
		GENERAL_ERROR,
		/// <summary>
		/// An error occurred during login to the VPN due to expired authentication.
		/// </summary>
		VPN_AUTHENTICATION_TIMEOUT,

		/// <summary>
		/// Not produced by the output parser. It is raised elsewhere when the CLI cannot be
		/// started.
		/// </summary>
		VPN_CLI_NOT_STARTED,

		/// <summary>
		/// Not produced by the output parser. It relates to the connect overload that takes a
		/// timeout.
		/// </summary>
		VPN_CONNECTION_TIMEOUT
	}
}
