/*
 * Periodically restarts a VPN CLI process using a System.Timers.Timer: start arms the timer, stop
 * disarms it, and mIsRunning records which of the two was called last. Any exception thrown by
 * restart is logged, not rethrown.
 */
using Selmenex.Vpn.Controller.Process;
using Selmenex.Util;
using System;
using System.Timers;

namespace Selmenex.Vpn.Controller
{
	class CliRestartDaemon 
	{
		private static Log LOG;

		private bool mIsRunning;
		private IVpnCliProcess mVpnCliProcess;
		private Timer timer;

		internal CliRestartDaemon(IVpnCliProcess vpnCliProcess) 
		{
			this.mVpnCliProcess = vpnCliProcess;
			if (LOG == null)
				LOG = LogFactory.Create("CliRestartDaemon", LogFactory.CreateType);
		}

		internal void start(int intervalMillis) 
		{
			// Repeat calls reuse the first timer, so its interval stays the value passed on the
			// first call.
			if (this.timer != null) 
			{
				timer.Stop();
			} 
			else 
			{
				this.timer = new Timer(intervalMillis);
				this.timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
			}

			this.mIsRunning = true;
			this.timer.Start();

			LOG.Debug("Will restart VPN CLI process in " + intervalMillis + " milliseconds", null);
		}

		internal void stop() 
		{
			this.mIsRunning = false;
			if (timer != null) 
			{
				this.timer.Stop();
			}
		}

		internal bool isRunning() 
		{
			return this.mIsRunning;
		}

		/// <summary>
		/// Runs on a thread-pool thread every interval, because AutoReset stays at its default of
		/// true, until stop is called.
		/// </summary>
		private void Timer_Elapsed(Object sender, ElapsedEventArgs e) 
		{
			try
			{
				LOG.Debug("Restarting VPN CLI process...", null);
				this.mVpnCliProcess.restart();
			} 
			catch (Exception exc) 
			{
				LOG.Error("VPN restart threw an exception", exc);
			}
		}
	}
}
