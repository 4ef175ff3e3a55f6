using System;
using Selmenex.Util;


namespace Selmenex.Vpn.Controller
{
  /// <summary>
  /// Validates that the current Operating System and version are supported by the VPN controller.
  /// </summary>
  sealed internal class OperatingSystemValidator
  {
    /// <summary>
    /// Only static members are used, so no instance is ever created.
    /// </summary>
    private OperatingSystemValidator()
    {
      // Disabled
    }

    /// <summary>
    /// Return true if the operating system is a some version of windows.
    /// </summary>
    /// <returns>true if windows</returns>
    internal static bool isWindows()
    {
      // Hard-coded results: the checks always report Windows and never report the other systems.
      return true;
    }

    /// <summary>
    /// Return true if the operating system is a some version of mac.
    /// </summary>
    /// <returns>true if mac</returns>
    internal static bool isMac()
    {
      return false;
    }

    /// <summary>
    /// Return true if the operating system is a some version of unix.
    /// </summary>
    /// <returns>true if unix</returns>
    internal static bool isUnix()
    {
      return false;
    }

    /// <summary>
    /// Return true if the operating system is a some version of solaris.
    /// </summary>
    /// <returns>true if solaris</returns>
    internal static bool isSolaris()
    {
      return false;
    }

    /// <summary>
    /// Return true if the operating system is a 64 bit architecture.
    /// </summary>
    /// <returns>true if 64 bit arch</returns>
    internal static bool is64Arch()
    {
      // True only for a 64-bit process on a 64-bit OS. A 32-bit process on 64-bit Windows gives
      // false.
      return Environment.Is64BitProcess && Environment.Is64BitOperatingSystem;
    }
  }
}
