/*
 * Typed application settings holding three locations for the VPN command-line client: two full
 * install paths and a bare file name. Each getter reads its value by the property's own name, so
 * renaming a property without renaming its configuration entry loses the override.
 */
using System.Configuration;

namespace Selmenex.Vpn.Controller.Properties
{
  /// <summary>
  /// Where the VPN CLI is installed. The program's .config file may override each value in its
  /// applicationSettings section.
  /// </summary>
  internal sealed class Settings : ApplicationSettingsBase
  {
    /// <summary>
    /// Synchronized wraps the instance so that calls from several threads are serialized, and every
    /// caller shares this one object through Default.
    /// </summary>
    private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

    public static Settings Default
    {
      get { return defaultInstance; }
    }

    /// <summary>
    /// Being application-scoped, these values have no setter and cannot be changed at run time;
    /// only the .config file overrides the defaults.
    /// </summary>
    [ApplicationScopedSetting]
    [DefaultSettingValue(@"C:\Program Files (x86)\Cisco\Cisco AnyConnect Secure Mobility Client\vpncli.exe")]
    public string WinCiscoExe86
    {
      get { return (string)this["WinCiscoExe86"]; }
    }

    [ApplicationScopedSetting]
    [DefaultSettingValue(@"C:\Program Files\Cisco\Cisco AnyConnect Secure Mobility Client\vpncli.exe")]
    public string WinCiscoExe
    {
      get { return (string)this["WinCiscoExe"]; }
    }

    [ApplicationScopedSetting]
    [DefaultSettingValue("vpncli.exe")]
    public string WinCiscoName
    {
      get { return (string)this["WinCiscoName"]; }
    }
  }
}
