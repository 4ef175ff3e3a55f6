/*
 * Tags each ICommand with the kind of CLI instruction it sends.
 */
namespace Selmenex.Vpn.Controller.Commands 
{
	public enum CommandType
	{
		CONNECT, DISCONNECT, QUIT, STATUS, USERNAME_PASSWORD, STATS
	}
}
