/*
 * Static factory returning an AnyconnectVpnCliProcess for the given executable path, typed as
 * IVpnCliProcess.
 */
using Selmenex.Vpn.Controller.Process;

namespace Selmenex.Vpn.Controller.Process 
{
	public sealed class VpnCliProcessFactory 
	{

		private VpnCliProcessFactory () {}

		public static IVpnCliProcess getCliProcess(string path) 
		{
			return new AnyconnectVpnCliProcess (path);
		}
	}
}
