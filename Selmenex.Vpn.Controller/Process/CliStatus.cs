/*
 * Lifecycle states of the CLI process, from startup through shutdown.
 */
namespace Selmenex.Vpn.Controller.Process 
{
	enum CliStatus 
	{
		STARTING,
		READY,
		STOPPING,
		STOPPED
	}
}
