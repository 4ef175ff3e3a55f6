/*
 * Asks the CLI for statistics by writing "stats", returning the write-and-flush result from
 * AbstractCommand.
 */
namespace Selmenex.Vpn.Controller.Commands 
{
	class StatsCommand : AbstractCommand
	{
		public override bool execute(System.IO.StreamWriter vpnCliOutputStream) {
			return this.executeCliCommand("stats", vpnCliOutputStream);
		}

		public override CommandType getCommandType() {
			return CommandType.STATS;
		}
	}
}
