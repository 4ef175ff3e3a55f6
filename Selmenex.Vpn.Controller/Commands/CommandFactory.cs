/*
 * Static factory that hides the concrete command classes behind ICommand. The connect and
 * credential commands keep the settings object they are given, and the others take no arguments.
 * The private constructor prevents instances.
 */
using Selmenex.Vpn.Controller.Commands;

namespace Selmenex.Vpn.Controller.Commands 
{
	public sealed class CommandFactory 
	{
		private CommandFactory() 
		{}

		public static ICommand connectCommand(VpnConnectionSettings vpnConnectionSettings) 
		{
			return new ConnectCommand(vpnConnectionSettings);
		}

		public static ICommand userPassCommand(VpnConnectionSettings vpnConnectionSettings) 
		{
			return new UsernamePasswordCommand(vpnConnectionSettings);
		}

		public static ICommand disconnectCommand() 
		{
			return new DisconnectCommand();
		}

		public static ICommand quitCommand() 
		{
			return new QuitCommand();
		}

		public static ICommand statusCommand() 
		{
			return new StatusCommand();
		}

		public static ICommand statsCommand()
		{
			return new StatsCommand();
		}
	}
}
