/*
 * Writes "status" to the CLI input stream; success means only that the line was written and
 * flushed.
 */
namespace Selmenex.Vpn.Controller.Commands 
{
	class StatusCommand : AbstractCommand
	{
		public override bool execute(System.IO.StreamWriter vpnCliOutputStream) {
			return this.executeCliCommand("status", vpnCliOutputStream);
		}

		public override CommandType getCommandType() {
			return CommandType.STATUS;
		}
	}
}
