/*
 * Callback the output parser fires when the CLI reports subsystem registration.
 */
namespace Selmenex.Vpn.Controller.Process 
{
	interface ICliReadyListener
	{

		void onCliReady();

	}
}
