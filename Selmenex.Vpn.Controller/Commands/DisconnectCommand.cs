/*
 * Writes the single line "disconnect" to the CLI input stream and reports whether that write
 * succeeded.
 */
namespace Selmenex.Vpn.Controller.Commands 
{
	class DisconnectCommand : AbstractCommand 
	{
		public override bool execute(System.IO.StreamWriter vpnCliOutputStream) 
		{
			return this.executeCliCommand("disconnect", vpnCliOutputStream);
		}

		public override CommandType getCommandType() 
		{
			return CommandType.DISCONNECT;
		}
	}
}
