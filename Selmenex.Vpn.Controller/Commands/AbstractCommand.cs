using System.IO;
using Selmenex.Util;

namespace Selmenex.Vpn.Controller.Commands 
{
	/// <summary>
	/// Base class for the CLI commands. Each command writes one or more lines to the process's
	/// standard input.
	/// </summary>
	abstract class AbstractCommand : ICommand 
	{

		private static Log LOG;

		public abstract bool execute(System.IO.StreamWriter vpnCliOutputStream);

		public abstract CommandType getCommandType();

		/// <summary>
		/// Sends the specified command to the VPN CLI process and returns true if no exception was
		/// thrown, false otherwise.
		/// </summary>
		/// <param name="cliCommand"></param>
		/// <param name="vpnCliOutputStream"></param>
		/// <returns></returns>
		internal bool executeCliCommand(string cliCommand, StreamWriter vpnCliOutputStream)
		{
            if (LOG == null)
				LOG = LogFactory.Create("AbstractCommand", LogFactory.CreateType);

			// The username and password are sent as plain command lines, so the text is never
			// logged for this type.
			if (this is UsernamePasswordCommand)
			{
				//  don't log the username/password data
				LOG.Debug("Executing UsernamePasswordCommand", null);
			}
			else 
			{
				LOG.Debug(string.Format("Executing command [{0}]", cliCommand), null);
			}
			bool success = false;
			try
			{
				// Flushed at once so the CLI sees the line without waiting for the writer's buffer
				// to fill.
				vpnCliOutputStream.WriteLine(cliCommand);
				vpnCliOutputStream.Flush();
				success = true;
			}
			catch (System.IO.IOException e) 
			{
				if (Log.IsLevelEnabled(LogLevel.Warning))
					LOG.Write(LogLevel.Warning, "Failed to execute VPN CLI command", e);
			}
			return success;
		}
	}
}
