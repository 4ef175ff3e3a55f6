using System;
using System.IO;
using Selmenex.Util;
using Selmenex.Vpn.Controller.Process;

namespace Selmenex.Vpn.Controller
{
  /// <summary>
  /// Constructs a VPN client.
  /// </summary>
  sealed public class VpnClientFactory
  {
    /// <summary>Logging facility</summary>
    private static Log LOG;
    private static LogType logType;

    /// <summary>
    /// Returns null when no default path validates. Callers must check for null.
    /// </summary>
    public static IVpnClient create(LogType lt)
    {
      logType = lt;
      // LOG is created only on the first call. Later calls keep the first log type for this
      // logger, though logType itself is overwritten.
      if(LOG == null)
        LOG = LogFactory.Create("VpnClientFactory", logType);
      IVpnClient vpnClient = null;

      //first, try windows specific path
      var paths = SystemDefaultVpnCliExecutable.getPaths();

      foreach (var path in paths)
      {
        if (validatePath(path))
        {
          vpnClient = create(path);
          break;
        }
      }
      return vpnClient;
    }

    // Create a VPN Client..
    public static IVpnClient create(string vpnCliExecutablePath)
    {
      // Throws ArgumentException instead of returning null, unlike the parameterless create
      // overload.
      if (!validatePath(vpnCliExecutablePath))
      {
        throw new ArgumentException("Invalid executable path " + vpnCliExecutablePath);
      }

      return new DefaultVpnClient(VpnCliProcessFactory.getCliProcess(vpnCliExecutablePath), logType);
    }

    /// <summary>
    /// Check if the system default path is valid or not.
    /// 
    /// </summary>
    /// <returns></returns>
    public static bool validateDefaultPath()
    {
      //first, try windows architecture specific path
      bool result = false;
      var paths = SystemDefaultVpnCliExecutable.getPaths();

      foreach (var path in paths)
      {
        if (validatePath(path))
        {
          result = true;
          break;
        }
      }
      return result;
    }

    /// <summary>
    /// Check if the VPN executable is installed at the specified location.
    /// </summary>
    /// <param name="vpnCliExecutablePath">full path to VPN CLI executable file</param>
    /// <returns></returns>
    public static bool validatePath(string vpnCliExecutablePath)
    {
      bool valid = false;
      try
      {
        // Both checks are needed: the file must exist and its name must equal the configured CLI
        // name exactly, case included.
        if (File.Exists(vpnCliExecutablePath) &&
          Path.GetFileName(vpnCliExecutablePath)==SystemDefaultVpnCliExecutable.getName())
        {
          valid = true;
        }
      }
      catch (Exception e)
      {
        // Any exception, such as an invalid path string, counts as not valid. LOG is null here if
        // no create call has run yet.
        LOG.Write(LogLevel.Error, "Failed to validate VPN CLI executable path", e);
      }
      return valid;
    }
  }
}
