/*
 * Connection states reported to listeners, including the update download and install phases.
 */
namespace Selmenex.Vpn.Controller 
{
	public enum VpnStatus 
	{
		CONNECTED, CONNECTING, DISCONNECTED, RECONNECTING, DOWNLOADING_UPDATE, PERFORMING_UPDATE
	}
}
