using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using Selmenex.Util;
using Selmenex.Vpn.Controller.Process;

namespace Selmenex.Vpn.Controller
{
  /// <summary>
  /// Packages VPN management capabilities.
  /// </summary>
  class DefaultVpnClient : IVpnCliApiListener, IVpnClient
  {
    private static Log LOG;
    private static LogType LOG_TYPE;

    /// <summary>
    /// Maximum number of milliseconds to wait for the vpn client to disconnect when attempting to start a client.
    /// </summary>
    private const int DISCONNECT_WAIT_MILLIS = 10 * 1000;

    /// <summary>
    /// Maximum number of milliseconds to wait for the vpn client to be ready.
    /// </summary>
    private const int STARTUP_WAIT_MILLIS = 30 * 1000;

    /// <summary>
    /// Millisecond time interval at which to restart the CLI
    /// </summary>
    private const int CLI_RESTART_MILLIS = 3 * 3600 * 1000; // 3 hours

    /// <summary>
    /// Collection of IVpnInfoListener objects that receive notification of changes in the VPN system.
    /// This collection must be synchronized with 'lock'. The notification occurs in the thread
    /// that changes the status.
    /// </summary>
    private readonly List<IVpnInfoListener> mListeners;

    /// <summary>
    /// If true then ignore notifications from the VPN CLI API.
    /// </summary>
    private volatile bool mPauseNotifications;

    /// <summary>
    /// Set by a login failure or an error that releases the startup wait, so connect returns false.
    /// </summary>
    private volatile bool mStartupFailed;

    /// <summary>
    /// Daemon thread that restarts the CLI after a fixed interval. Must start and stop this daemon
    /// to track state.
    /// </summary>
    private CliRestartDaemon mCliRestartDaemon;

    /// <summary>
    /// Latch that is counted down when the VPN is shutdown.
    /// </summary>
    private ManualResetEvent mShutdownLatch;

    /// <summary>
    /// Latch that is counted down when the VPN completes startup and becomes ready.
    /// </summary>
    private ManualResetEvent mStartupLatch;

    /// <summary>
    /// Separate thread that manages the vpn command line client process (executable).
    /// </summary>
    private IVpnCliProcess mVpnCliProcess;

    /// <summary>
    /// settings to use for the current VPN connection
    /// </summary>
    private VpnConnectionSettings mSettings;

    /// <summary>
    /// current ViscosityVPN status. 
    /// </summary>
    private volatile VpnStatus mCurrentVpnStatus;

    private Object syncObject;
    #region Construction

    /// <summary>
    /// Listeners and status are guarded by syncObject. The shutdown latch starts set, so the first
    /// connect does not wait for a disconnect that will never come. The startup latch starts unset.
    /// </summary>
    internal DefaultVpnClient(IVpnCliProcess vpnCliProcess, LogType logType)
    {
      mVpnCliProcess = vpnCliProcess;
      mListeners = new List<IVpnInfoListener>();
      mCliRestartDaemon = new CliRestartDaemon(mVpnCliProcess);
      mCurrentVpnStatus = VpnStatus.DISCONNECTED;
      this.syncObject = new Object();
      DefaultVpnClient.LOG_TYPE = logType;
      LOG = LogFactory.Create("DefaultVpnClient", logType);
      mStartupLatch = new ManualResetEvent(false);
      mShutdownLatch = new ManualResetEvent(true);
    }
    #endregion

    #region VpnClient implementation
    public IPAddress ServerIP { get; private set; }

    public bool connect(VpnConnectionSettings vpnConnectionSettings)
    {
      return this.connect(vpnConnectionSettings, STARTUP_WAIT_MILLIS);
    }

    /// <summary>
    /// Returns false when the CLI process is not alive or the status is not DISCONNECTED after the
    /// cleanup steps. Also returns false when startup was released by a login failure or an error.
    /// A timeout kills the process, reports VPN_CONNECTION_TIMEOUT and returns false.
    /// </summary>
    public bool connect(VpnConnectionSettings vpnConnectionSettings, int timeout)
    {
      bool success = true;

      // Prepare for startup
      LOG.Trace("VPN: Connect");

      try
      {
        // Notifications stay paused while a leftover connection is torn down. Listeners therefore
        // do not see the intermediate DISCONNECTED status or errors from that teardown.
        pauseNotifications(true);
        // Reset before the connect command is queued. A Set from an earlier attempt would
        // otherwise release the wait at once.
        mStartupLatch.Reset();
        mStartupFailed = false;

        if (!mVpnCliProcess.isAlive())
        {
          LOG.Trace("Starting client process");
          mVpnCliProcess.start(this);
        }
        else
        {
          LOG.Trace("Client process already started");
        }

        // After the CLI process has started, start the cli restart daemon
        if (!mCliRestartDaemon.isRunning())
        {
          mCliRestartDaemon.start(CLI_RESTART_MILLIS);
        }

        // Make sure that any in-progress connections are disconnected.
        int start = Environment.TickCount;
        LOG.Debug("Waiting in 'connect' for VPN shutdown...");

        // The shutdown latch is only ever reset by waitForDisconnect. Unless one is in progress,
        // this returns immediately.
        if (!mShutdownLatch.WaitOne(DISCONNECT_WAIT_MILLIS))
        {
          LOG.Warning(String.Format("Failed to wait for VPN disconnect while starting a new connection, {0} ticks",
              Environment.TickCount - start));
        }
        else
        {
          LOG.Debug(String.Format("Waited {0} ticks for shutdown in VPN connect.", Environment.TickCount - start));
        }

        // Only an actual status of DISCONNECTED lets the connect proceed. The latch alone does not
        // prove it.
        if (VpnStatus.DISCONNECTED != mCurrentVpnStatus)
        {
          LOG.Warning(String.Format("VPN not disconnected on initial login, status is {0}. Disconnecting...",
              mCurrentVpnStatus));
          waitForDisconnect();
        }

        // Start the connection.
        pauseNotifications(false);

        // The start call can stop the process when the CLI never became ready, so liveness is
        // checked again here.
        if (mVpnCliProcess.isAlive())
        {
          if (VpnStatus.DISCONNECTED == mCurrentVpnStatus)
          {
            start = Environment.TickCount;
            LOG.Debug("Connecting...");
            // onLoginRequested reads the stashed settings later, from a parser thread. They must
            // be set before the connect command is queued.
            mSettings = vpnConnectionSettings; // Stash the settings for when Viscosity wants a username/password
            mVpnCliProcess.queueCommand(Commands.CommandFactory.connectCommand(mSettings));

            // Now wait for the startup latch to fire.
            if (!mStartupLatch.WaitOne(timeout))
            {
              LOG.Warning(String.Format("Hit timeout waiting for VPN to connect, {0} ticks.",
                  Environment.TickCount - start));
              // Gave up waiting for connection - killing process
              mVpnCliProcess.stop();
              notifyError(VpnError.VPN_CONNECTION_TIMEOUT);
              success = false;
            }
            else if (!mStartupFailed && (VpnStatus.CONNECTED == getStatus() || VpnStatus.CONNECTING == getStatus()))
            {
              // VPN is now ready to use. We check for CONNECTING as
              // this may occur if the countdown was triggered by
              // timeout value being too small
              LOG.Info(String.Format("VPN Client Process started (StartupLatch fired), {0} ticks.",
                  Environment.TickCount - start));
            }
            else
            {
              // Countdown was triggered by abort
              LOG.Info(String.Format("VPN Client process aborted, state = {0}, {1} ticks.",
                  getStatus(), Environment.TickCount - start));
              success = false;
            }
          }
          else
          {
            LOG.Error("VPN is not disconnected. VPN status is: " + mCurrentVpnStatus);
            notifyError(VpnError.VPN_CONNECTION_TIMEOUT);
            return false; // can not finish connection process..
          }
        }
        else
        {
          LOG.Error("VPN CLI process failed to start");
          notifyError(VpnError.VPN_CLI_NOT_STARTED);
          return false; //failed to start vpn cli properly... can not proceed
        }
      }
      catch (ThreadAbortException e)
      {
        notifyError(VpnError.GENERAL_ERROR);
        LOG.Error("Interrupted waiting for startup", e);
      }

      return success;
    }

    public void disconnect()
    {
      LOG.Trace("VPN: Disconnect");

      try
      {
        if (VpnStatus.CONNECTED == mCurrentVpnStatus)
        {
          LOG.Debug("Disconnecting...");
          waitForDisconnect();
        }

        if (mVpnCliProcess.isAlive())
        {
          mVpnCliProcess.stop();
        }

        if (mCliRestartDaemon.isRunning())
        {
          mCliRestartDaemon.stop();
        }
      }
      catch (ThreadAbortException e)
      {
        LOG.Error("Interrupted waiting for shutdown", e);
      }
    }

    /// <summary>
    /// Status writes happen under the same lock in notifyStatus. Reads here therefore see a
    /// completed update.
    /// </summary>
    public VpnStatus getStatus()
    {
      lock (syncObject)
      {
        return mCurrentVpnStatus;
      }
    }

    public String getExecutablePath()
    {
      return mVpnCliProcess.getExecutablePath();
    }

    public void addVpnInfoListener(IVpnInfoListener vpnInfoListener)
    {
      lock (syncObject)
      {
        if (vpnInfoListener != null)
          mListeners.Add(vpnInfoListener);
      }
    }

    public void removeVpnInfoListener(IVpnInfoListener vpnInfoListener)
    {
      lock (syncObject)
      {
        if (vpnInfoListener != null)
          mListeners.Remove(vpnInfoListener);
      }
    }

    /// <summary>
    /// Resets the latch before queueing the disconnect. onDisconnected then sets it, and this call
    /// blocks at most DISCONNECT_WAIT_MILLIS.
    /// </summary>
    private void waitForDisconnect()
    {
      mShutdownLatch.Reset();
      mVpnCliProcess.queueCommand(Commands.CommandFactory.disconnectCommand());

      if (!mShutdownLatch.WaitOne(DISCONNECT_WAIT_MILLIS))
      {
        LOG.Warning("Hit time limit waiting for disconnect");
      }
    }
    #endregion

    #region VPN API Events
    public void onVersionAnnounced(String version)
    {
      LOG.Debug("VPN version is: " + version);
    }

    /// <summary>
    /// Called from a parser thread when the CLI asks for credentials. Nothing is sent if connect
    /// has not stored settings yet.
    /// </summary>
    public void onLoginRequested()
    {
      if (mSettings != null)
      {
        LOG.Debug("Login Requested called: passing username and password");
        mVpnCliProcess.queueCommand(Commands.CommandFactory.userPassCommand(mSettings));
      }
      else
      {
        LOG.Warning("Login Requested with null VPN Settings! Skipping command...");
      }
    }

    /// <summary>
    /// Asks for stats right after connecting. The command loop then keeps sending status commands
    /// whenever the queue is idle.
    /// </summary>
    public void onConnected()
    {
      notifyStatus(VpnStatus.CONNECTED);
      mVpnCliProcess.queueCommand(Commands.CommandFactory.statsCommand());
    }

    public void onConnecting()
    {
      notifyStatus(VpnStatus.CONNECTING);
    }

    /// <summary>
    /// Publishes the status before setting the shutdown latch, so a thread waiting on the latch
    /// then reads DISCONNECTED.
    /// </summary>
    public void onDisconnected()
    {
      notifyStatus(VpnStatus.DISCONNECTED);
      if (mShutdownLatch != null)
      {
        mShutdownLatch.Set();
      }
    }

    public void onReconnecting()
    {
      notifyStatus(VpnStatus.RECONNECTING);
    }

    public void onDownloadingUpdate()
    {
      notifyStatus(VpnStatus.DOWNLOADING_UPDATE);
    }

    public void onPerformingUpdate()
    {
      notifyStatus(VpnStatus.PERFORMING_UPDATE);
    }

    public void onQuit()
    {
      // ignored
    }

    /// <summary>
    /// Runs on the process's own callback path. restart takes the process lock and blocks until the
    /// new CLI is ready, or until READY_WAIT_MILLIS runs out.
    /// </summary>
    public void onQuitUnexpectedly()
    {
      LOG.Warning("VPN Process terminated unexpectedly! Restarting...");
      mVpnCliProcess.restart();
    }

    /// <summary>
    /// Marks the startup failed and releases the startup wait first, so connect returns false.
    /// </summary>
    public void onLoginFailed()
    {
      mStartupFailed = true;
      countDownStartup();
      notifyError(VpnError.VPN_LOGIN_FAILED);
      mVpnCliProcess.stop();
    }

    /// <summary>
    /// Same order as onLoginFailed: release the startup wait, report the error, then stop the CLI.
    /// </summary>
    public void onError(VpnError vpnError)
    {
      mStartupFailed = true;
      countDownStartup();
      notifyError(vpnError);
      mVpnCliProcess.stop();
    }

    public IPAddress ClientIPv4 { get; set; }

    public IPAddress ClientIPv6 { get; set; }

    /// <summary>
    /// The startup latch is released only after ServerIP is stored, so connect's caller can read
    /// it.
    /// </summary>
    public void OnServerIP(IPAddress addr)
    {
      ServerIP = addr;
      countDownStartup();
    }

    /// <summary>
    /// Count down and release if it is waiting for VPN startup to complete.
    /// </summary>
    private void countDownStartup()
    {
      if (mStartupLatch != null)
      {
        mStartupLatch.Set();
      }
    }
    #endregion

    /// <summary>
    /// Set the notification pause flag. If true, then do not notify from API events.
    /// If false, then notify. This is needed so that we can connect/disconnect quietly in a busy loop.
    /// </summary>
    private void pauseNotifications(bool pause)
    {
      mPauseNotifications = pause;
    }

    /// <summary>
    /// Notify the listeners that there is a new vpn status.
    /// </summary>
    /// <param name="status">new connection status</param>
    private void notifyStatus(VpnStatus status)
    {
      lock (syncObject)
      {
        // The status is stored even when notifications are paused. Pausing only suppresses the
        // listener calls.
        VpnStatus prevStatus = mCurrentVpnStatus;
        // Update mCurrentVPNStatus regardless of any status change.
        mCurrentVpnStatus = status;
        if (prevStatus != mCurrentVpnStatus)
        {
          LOG.Info(String.Format("Status change from {0} to {1}.", prevStatus, status));
          if (!mPauseNotifications && !prevStatus.Equals(status))
          {
            // Listeners are called while the lock is held. A listener that calls
            // addVpnInfoListener or removeVpnInfoListener on this thread would modify the list
            // during enumeration and throw.
            foreach (IVpnInfoListener l in mListeners)
            {
              try
              {
                l.OnVpnStatusChange(status);
              }
              catch (Exception e)
              {
                LOG.Error("Error on notifying status", e);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Notify the listeners of an error.
    /// </summary>
    /// <param name="error">error</param>
    private void notifyError(VpnError error)
    {
      lock (syncObject)
      {
        // Errors raised while paused, such as during the cleanup in connect, are dropped and not
        // queued.
        if (!mPauseNotifications)
        {
          foreach (IVpnInfoListener l in mListeners)
          {
            try
            {
              l.OnVpnError(error);
            }
            catch (Exception e)
            {
              LOG.Error("Error on notifying error", e);
            }
          }
        }
      }
    }
  }
}
