using System;
using System.Collections.Generic;
using Selmenex.Vpn.Controller.Properties;

namespace Selmenex.Vpn.Controller
{
  /// <summary>
  /// Defines a default path for the VpnCli executable on the current OS.
  /// </summary>
  sealed internal class SystemDefaultVpnCliExecutable
  {
    /// <summary>
    /// This class is a utility class and should not be instantiated.
    /// </summary>
    private SystemDefaultVpnCliExecutable()
    {
    }

    /// <summary>
    /// Returns a system specific sugggested path to the Viscosity CLI Executable
    /// </summary>
    internal static List<string> getPaths()
    {
      // Order matters: callers use the first path that validates, so the WinCiscoExe86 entry is
      // tried before WinCiscoExe.
      List<string> paths = new List<string>();

      if (OperatingSystemValidator.isWindows())
      {
        paths.Add(Settings.Default.WinCiscoExe86);
        paths.Add(Settings.Default.WinCiscoExe);
      }
      return paths;
    }

    /// <summary>
    /// Return a system specific name for the Viscosity CLI tool.
    /// </summary>
    internal static String getName()
    {
      // Stays empty unless isWindows() is true. An empty name would match no file name in
      // validatePath.
      String name = "";

      if (OperatingSystemValidator.isWindows())
      {
        name = Settings.Default.WinCiscoName;
      }

      return name;
    }
  }
}
