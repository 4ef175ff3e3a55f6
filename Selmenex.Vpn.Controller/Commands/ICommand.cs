/*
 * One instruction that writes itself to the CLI's input stream.
 */
using System.IO;
namespace Selmenex.Vpn.Controller.Commands 
{
	public interface ICommand 
	{

		bool execute(System.IO.StreamWriter vpnCliOutputStream);

		CommandType getCommandType();

	}
}
