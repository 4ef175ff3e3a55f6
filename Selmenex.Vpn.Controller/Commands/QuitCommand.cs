/*
 * Writes the line "quit" to the CLI input; the result is true when the write and flush complete,
 * and false on an IOException.
 */
namespace Selmenex.Vpn.Controller.Commands 
{
	class QuitCommand : AbstractCommand 
	{
		public override bool execute(System.IO.StreamWriter vpnCliOutputStream) 
		{
			return this.executeCliCommand("quit", vpnCliOutputStream);
		}

		public override CommandType getCommandType() 
		{
			return CommandType.QUIT;
		}
	}
}
