using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Selmenex.Vpn.Controller.Commands;
using Selmenex.Util;

namespace Selmenex.Vpn.Controller.Process
{
  /// <summary>
  /// Implements a thread and support classes to perform the headless VPN CLI behavior.
  /// </summary>
  class AnyconnectVpnCliProcess : IVpnCliProcess, ICliReadyListener
  {
    private static Log LOG;

    /// <summary>
    /// Timeout value for cli shutdown
    /// </summary>
    private const int SHUTDOWN_WAIT_MILLIS = 20 * 1000;


    /// <summary>
    /// Timeout value for cli ready
    /// </summary>
    private const int READY_WAIT_MILLIS = 20 * 1000;

    /// <summary>
    /// Thread running flag.
    /// </summary>
    volatile bool mIsProcessThreadRunning;
    
    BlockingCollection<ICommand> mCommandQueue;

    /// <summary>
    /// Processing status.
    /// </summary>
    CliStatus mCurrentCliStatus;
    /// <summary>
    /// Latch that is counted down when the VPN CLI is up and running.
    /// </summary>
    ManualResetEvent mOnCliReady;

    /// <summary>
    /// Latch that is counted down when the VPN CLI stops running.
    /// </summary>
    ManualResetEvent mOnShutdown;

    /// <summary>
    /// Stores the path to the executable process.
    /// </summary>
    string mExecutablePath;

    /// <summary>
    /// Separate thread that reads the vpn client standard error stream.
    /// </summary>
    Thread mErrorParser;

    /// <summary>
    /// Separate thread that reads the vpn client standard output stream.
    /// </summary>
    Thread mOutputParser;

    /// <summary>
    /// Primary thread that organizes all of the VPN process support threads.
    /// </summary>
    Thread mProcessThread;

    /// <summary>
    /// IVpnCliApiListener object that is called by output parser threads for event notification.
    /// </summary>
    IVpnCliApiListener mVpnCliApiListener;

    object LockObject;

    #region Process Management
    
    /// <summary>
    /// Constructor for AnyconnectVpnCliProcess.
    /// </summary>
    /// <param name="executablePath">path to VPN CLI Executable</param>
    internal AnyconnectVpnCliProcess(string executablePath)
    {
      // The command queue is created once and survives restarts. Commands queued while stopped run
      // after the next start.
      mExecutablePath = executablePath;
      mCommandQueue = new BlockingCollection<ICommand>();
      LockObject = new object();
      if(LOG == null)
        LOG = LogFactory.Create("AnyconnectVpnCliProcess", LogFactory.CreateType);
    }

    /// <summary>
    /// Returns the path to the undrelying executable process.
    /// </summary>
    public string getExecutablePath()
    {
      return mExecutablePath;
    }

    /// <summary>
    /// Sets the process state to the provided cli status.
    /// </summary>
    /// <param name="newCliStatus">cli status</param>
    private void setCliStatus(CliStatus newCliStatus)
    {
      mCurrentCliStatus = newCliStatus;
    }

    /// <summary>
    /// Start the VPN process thread.
    /// </summary>
    /// <param name="vpnCliApiListener">VPN CLI API listener</param>
    public void start(IVpnCliApiListener vpnCliApiListener)
    {
      // Blocks the caller for up to READY_WAIT_MILLIS while holding the lock, so isAlive and stop
      // cannot run from other threads until this returns.
      lock(LockObject)
      {
        LOG.Write(LogLevel.Debug, "Starting VPN CLI process...");

        try
        {
          if (!mIsProcessThreadRunning)
          {
            mVpnCliApiListener = vpnCliApiListener;
            // Start the VPN CLI startup.
            mProcessThread = new Thread(this.run);
            mProcessThread.Name = "AnyConnectCliProcessThread";
            // Set before the thread starts so the run loop sees it as true. The ready event is
            // created new each time so an earlier Set cannot release this wait.
            mIsProcessThreadRunning = true;
            mOnCliReady = new ManualResetEvent(false);
            mProcessThread.Start();

            // Now wait for the ready latch to fire.
            if (!mOnCliReady.WaitOne(READY_WAIT_MILLIS))
            {
                LOG.Write(LogLevel.Warning, "Hit time limit waiting for VPN CLI to become ready");
                // stop re-enters the same lock on this thread, which Monitor allows.
                stop(); // Gave up waiting for cli, stop calling out
                mVpnCliApiListener.onError(VpnError.VPN_CLI_NOT_STARTED);
            }
            else
            {
              LOG.Info("VPN CLI process has been started! (OnCliReady fired)");
            }
          }
          else
          {
            LOG.Warning("VPN CLI process is already running");
            // Thrown outside the ThreadAbortException catch, so the caller receives it.
            throw new InvalidOperationException("VPN CLI process is already running");
          }
        }
        catch (ThreadAbortException e)
        {
          LOG.Error("Interrupted waiting for start", e);
        }
      }
    }

    /// <summary>
    /// Stop the VPN CLI process thread.
    /// </summary>
    public void stop()
    {
      // Clearing the flag makes the command loop exit within about one queue poll of 1000 ms. Then
      // run's finally block sets mOnShutdown.
      lock(LockObject)
      {
        // Unconditionally stop in case already stopping or is in troubled state
        int startTime = Environment.TickCount;
        LOG.Debug("Stopping VPN CLI process...");

        if (mIsProcessThreadRunning)
        {
          try
          {
            // A new shutdown event is created before the flag is cleared, so run's finally block
            // sets the event this call waits on.
            mOnShutdown = new ManualResetEvent(false);
            mIsProcessThreadRunning = false;

            // Now wait for the shutdown latch to fire.
            if (!mOnShutdown.WaitOne(SHUTDOWN_WAIT_MILLIS))
            {
              LOG.Warning(String.Format(
                "Hit time limit waiting for VPN CLI to shutdown, {0} ticks",
                (Environment.TickCount - startTime)));
            }
            else
            {
              LOG.Debug(String.Format(
                "Waited {0} ticks for VPN to shut down.",
                (Environment.TickCount - startTime)));
            }
          }
          catch (ThreadAbortException)
          {
            LOG.Warning("Interrupted while waiting for VPN CLI process thread to shutdown");
          }
        }
        else
        {
          LOG.Info("VPN CLI process is already stopped");
        }
      }
    }

    /// <summary>
    /// Check if the VPN CLI thread is operating.
    /// </summary>
    /// <returns>true / false</returns>
    public bool isAlive()
    {
      lock(LockObject)
      {
        return mIsProcessThreadRunning;
      }
    }

    /// <summary>
    /// Stops and starts the VPN process.
    /// </summary>
    public void restart()
    {
      // Stop and start happen under one lock, so no other start can slip in between.
      lock(LockObject)
      {
        if (mVpnCliApiListener != null)
        {
          LOG.Warning("Restarting VPN CLI process");
          stop();
          start(mVpnCliApiListener);
        }
      }
    }

    /// <summary>
    /// Add a command to the command queue. This method is also
    /// called by the API event parser threads so that it
    /// can append dynamically generated commands.
    /// </summary>
    /// <param name="command">command to run</param>
    public void queueCommand(ICommand command)
    {
      // Queue a command if the process is running, regardless of CLI process state
      if (!mCommandQueue.TryAdd(command))
      {
        LOG.Error(String.Format("Failed to queue VPN CLI command [{0}], CLI status is: {1}", command, mCurrentCliStatus));
      }
    }

    #endregion Process Management

    /// <summary>
    /// This callback method is called when the CLI API is ready for starting a connection.
    /// </summary>
    public void onCliReady()
    {
      mOnCliReady.Set();
    }

    /// <summary>
    /// This is the callback method that is run by the thread.
    /// </summary>
    public void run()
    {
      setCliStatus(CliStatus.STARTING);
      LOG.Debug("Starting " + mProcessThread.Name + "...");

      // Note: Be careful with locking, you are starting a process here.
      System.Diagnostics.Process cliProcess = new System.Diagnostics.Process();
      cliProcess.StartInfo.FileName = mExecutablePath;
      cliProcess.StartInfo.UseShellExecute = false;               // Start in this runtime environment
      cliProcess.StartInfo.CreateNoWindow = true;                 // Don't display a window if VPN CLI writes to standard console
      cliProcess.StartInfo.RedirectStandardError = true;
      cliProcess.StartInfo.StandardErrorEncoding = Encoding.UTF8;
      cliProcess.StartInfo.RedirectStandardInput = true;
      cliProcess.StartInfo.RedirectStandardOutput = true;
      cliProcess.StartInfo.StandardOutputEncoding = Encoding.UTF8;
      cliProcess.StartInfo.Arguments = "-s";                      // Run in interactive mode

      // Initialize the input and output streams
      StreamWriter vpnOutputStream = null;
      bool queueQuitCommand = true;
      bool started = false;

      try
      {
        // Start the VPN process
        started = cliProcess.Start();
        if (started)
        {
          LOG.Debug("Launched the VPN CLI process");

          // Get the process input stream
          vpnOutputStream = cliProcess.StandardInput;
          LOG.Debug("Standard Input encoding is " + vpnOutputStream.Encoding);

          // Execute the input stream handling following a successful VPN initialization
          if (startCliOutputParserThreads(cliProcess.StandardError, cliProcess.StandardOutput))
          {
            // false means a command failed to write, so the input is assumed broken and no quit
            // command is sent.
            if (!loopAndExecuteCliCommands(vpnOutputStream))
            {
              queueQuitCommand = false;
            }
          }
        }
        else
        {
          LOG.Error("Failed to start a VPN CLI process");
          queueQuitCommand = false;
        }
      }
      catch (IOException e)
      {
        LOG.Error("An error occurred writing to the VPN CLI process output stream", e);
        queueQuitCommand = false;
      }
      catch (System.ComponentModel.Win32Exception e)
      {
        // The executable could not be started, for example because the file is missing.
        LOG.Error("Failed to start a VPN CLI process", e);
        queueQuitCommand = false;
      }
      finally
      {
        LOG.Debug(mProcessThread.Name + " is stopping...");
        setCliStatus(CliStatus.STOPPING);
        // Cleared here as well, so a thread that ended on its own reports as not alive.
        mIsProcessThreadRunning = false;

        // Try to quit the VPN cli process if any shutting down errors were encountered
        // in the runnable threads.       
        if (queueQuitCommand)
        {
          quitVpnCli(cliProcess);
        }

        // Stop the VPN input stream helpers
        stopCliOutputParserThreads();

        // Close the output stream.
        if (vpnOutputStream != null)
        {
          try
          {
            vpnOutputStream.Close();
          }
          catch (IOException e)
          {
            LOG.Error("Error trying to close VPN process output stream", e);
          }
        }

        // A process that never started has nothing to kill.
        if (started)
        {
          killProcess(cliProcess);
        }

        setCliStatus(CliStatus.STOPPED);
        LOG.Debug("Finished shutting down " + mProcessThread.Name);

        // Always reports DISCONNECTED to the listener, even after a failed launch. This also
        // releases any waitForDisconnect.
        if (mVpnCliApiListener != null)
        {
          mVpnCliApiListener.onDisconnected();
        }

        // Notify the VPN client that the process thread has terminated
        if (mOnShutdown != null)
        {
          mOnShutdown.Set();
        }
      }
    }

    #region VpnCli Management Helpers

    /// <summary>
    /// Prepare and start the VPN process output channels.
    /// </summary>
    /// <param name="standardErrorStream">The process standard error stream</param>
    /// <param name="standardOutputStream">The process standard output stream</param>
    /// <returns>true/false</returns>
    private bool startCliOutputParserThreads(StreamReader standardErrorStream, StreamReader standardOutputStream)
    {
      bool started = false;
      LOG.Debug("Starting VPN CLI output parser threads...");

      if (standardErrorStream != null && standardOutputStream != null)
      {
        // Any existing threads are destroyed before the cli is started
        if (mOutputParser != null || mErrorParser != null)
        {
          LOG.Warning("VPN CLI output parser threads are already running. Stopping them...");
          stopCliOutputParserThreads();
        }

        // Start stream helpers
        CliOutputParser errorParserRunnable = new CliOutputParser(standardErrorStream, mVpnCliApiListener, this);
        errorParserRunnable.Name = "stderr";
        mErrorParser = new Thread(errorParserRunnable.run);
        mErrorParser.Name = "VpnCliErrorParser";

        CliOutputParser outputParserRunnable = new CliOutputParser(standardOutputStream, mVpnCliApiListener, this);
        outputParserRunnable.Name = "stdout";
        mOutputParser = new Thread(outputParserRunnable.run);
        mOutputParser.Name = "VpnCliOutputParser";

        mErrorParser.Start();
        mOutputParser.Start();

        started = true;
      }
      else
      {
        LOG.Warning("VPN CLI output parser threads were not started because the input streams are null");
      }
      return started;
    }

    /// <summary>
    /// Stop the VPN on-demand process output channels.
    /// </summary>
    private void stopCliOutputParserThreads()
    {
      // Stop the VPN input streams
      if (mOutputParser != null)
      {
        LOG.Debug("Stopping VPN CLI standard out parser thread...");
        mOutputParser.Abort();
        mOutputParser = null;
      }

      if (mErrorParser != null)
      {
        LOG.Debug("Stopping VPN CLI standard error parser thread...");
        mErrorParser.Abort();
        mErrorParser = null;
      }
    }

    /// <summary>
    /// Run by the main VPN process thread to do the work looping and executing the VPN CLI commands.
    /// </summary>
    /// <param name="vpnOutputStream">The process standard output stream</param>
    /// <returns>true/false</returns>
    private bool loopAndExecuteCliCommands(StreamWriter vpnOutputStream)
    {
      bool success = true;
      bool userPassQueued = false;
      // Commands are taken from the queue only after onCliReady fires. Until then, queued commands
      // wait.
      if (waitForReady())
      {
        setCliStatus(CliStatus.READY);

        while (mIsProcessThreadRunning)
        {
          try
          {
            ICommand command;
            if (!mCommandQueue.TryTake(out command, 1000))
            {
              command = null;
            }

            // Once credentials have been sent, each idle 1000 ms poll sends a status command.
            // Example: 10 idle seconds send about 10 status commands.
            if (command == null && userPassQueued)
            {
              // We have completed a connection, requesting status info.
              command = CommandFactory.statusCommand();
            }
            else if (command!=null && CommandType.USERNAME_PASSWORD == command.getCommandType())
            {
              userPassQueued = true;
            }

            if (command != null)
            {
              if (!command.execute(vpnOutputStream))
              {
                success = false;
                break;
              }
            }
          }
          catch (ThreadAbortException)
          {
            // An abort while the flag is still set ends the loop. This does not change the success
            // result.
            if (mIsProcessThreadRunning)
            {
              LOG.Warning("Interrupted while polling VPN CLI command queue");
              break;
            }
            else
            {
              mIsProcessThreadRunning = false;
            }
          }
        }
      }
      else
      {
        LOG.Error("Failed to loop and execute commands because the VPN CLI did not become ready");
      }
      return success;
    }

    /// <summary>
    /// Waits for the VPN CLI to be ready to start connecting.
    /// </summary>
    /// <returns>true / false</returns>
    private bool waitForReady()
    {
      bool ready = false;
      try
      {
        if (mOnCliReady.WaitOne(READY_WAIT_MILLIS))
        {
          ready = true;
        }
      }
      catch (ThreadAbortException)
      {
        LOG.Warning("Interrupted while waiting for VPN subsystem to register");
      }
      return ready;
    }

    /// <summary>
    /// Sends the quit command to VPN CLI.
    /// </summary>
    /// <param name="process">Process that encapsulates the VPN CLI</param>
    /// <returns>true/false</returns>
    private bool quitVpnCli(System.Diagnostics.Process process)
    {
      bool success = false;
      LOG.Debug("Quitting VPN CLI...");

      StreamWriter os = process.StandardInput;
      if (os != null)
      {
        CommandFactory.quitCommand().execute(os);
        try
        {
          // Waits at most 2000 ms for a clean exit. killProcess then ends the process if it is
          // still running.
          success = process.WaitForExit(2000);
        }
        catch (ThreadAbortException)
        {
          LOG.Warning("Interrupted while waiting for VPN CLI to quit");
        }
      }
      else
      {
        LOG.Warning("Failed to quit VPN CLI because the output stream is null");
      }
      return success;
    }

    /// <summary>
    /// Kill the VPN CLI process if it is still running
    /// </summary>
    /// <param name="process">The process that encapsulates the VPN CLI</param>
    /// <returns>true/false</returns>
    private bool killProcess(System.Diagnostics.Process process)
    {
      // Always returns true, whatever the outcome.
      bool killed = true;

      if (process != null && !process.HasExited)
      {
        LOG.Warning("VPN CLI process is still running. Destroying forcibly...");

        try
        {
          process.Kill();
        }
        catch (ThreadAbortException)
        {
          // Happens occasionally. Don't print the stack trace at LOG.warning.
          LOG.Warning("Interrupted while validating if the VPN CLI process was killed");
        }
      }
      else if (process != null)
      {
        LOG.Debug("VPN CLI process exited with status " + process.ExitCode);
      }
      return killed;
    }

    #endregion VpnCli Management Helpers
  }
}
