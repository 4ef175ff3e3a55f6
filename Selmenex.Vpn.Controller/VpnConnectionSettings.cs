using System;
using Selmenex.Util;

namespace Selmenex.Vpn.Controller
{
  /// <summary>
  /// Encapsulates connection settings for a VPN connection.
  /// </summary>
  public sealed class VpnConnectionSettings
  {
    private static Log LOG;

    /// <summary>
    /// Constructor for VpnConnectionSettings.
    /// </summary>
    /// <param name="username">VPN username</param>
    /// <param name="password">VPN password</param>
    /// <param name="url">VPN url, containing the profile name</param>
    public VpnConnectionSettings(string username, string password, string url)
    {
      Username = username;
      Password = password;
      Url = url;
      if(LOG == null)
        LOG = LogFactory.Create("VpnConnectionSettings", LogFactory.CreateType);
    }

    /// <summary>
    /// VPN username
    /// </summary>
    public String Username { get; private set; }

    /// <summary>
    /// VPN password
    /// </summary>
    public String Password { get; private set; }

    /// <summary>
    /// VPN url, containing the profile name
    /// </summary>
    public String Url { get; set; }

    /// <summary>
    /// Equality covers the password too. Settings with the same user and URL but different
    /// passwords are not equal.
    /// </summary>
    public override bool Equals(object o)
    {
      if (this == o) return true;

      var that = o as VpnConnectionSettings;
      return that != null &&
        Username == that.Username &&
        Password == that.Password &&
        Url ==that.Url;
    }

    /// <summary>
    /// The hash combines the same three fields as Equals, with a factor of 31. A null field counts
    /// as 0. Url has a public setter, so changing it changes the hash of a stored instance.
    /// </summary>
    public override int GetHashCode()
    {
      int result = Username != null ? Username.GetHashCode() : 0;
      result = 31 * result + (Password != null ? Password.GetHashCode() : 0);
      result = 31 * result + (Url != null ? Url.GetHashCode() : 0);
      return result;
    }
  }
}
