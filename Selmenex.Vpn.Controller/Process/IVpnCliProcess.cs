/*
 * Controls an external VPN CLI process: start it with an event listener, queue commands, stop or
 * restart it.
 */
using Selmenex.Vpn.Controller.Commands;

namespace Selmenex.Vpn.Controller.Process 
{
	public interface IVpnCliProcess 
	{
		string getExecutablePath();

		void start(IVpnCliApiListener vpnCliApiListener);

		void stop();

		void restart();

		void queueCommand(ICommand command);

		bool isAlive();
	}
}
