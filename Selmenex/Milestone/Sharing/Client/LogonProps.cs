/*
 * A plain holder of auto-properties for one logon: six strings for server, user and VPN details
 * and four boolean flags, with no logic or validation.
 */
namespace Selmenex.Milestone.Sharing.Client
{
    internal class LogonProps
    {
        internal string Server { get; set; }
        internal string User { get; set; }
        internal string Password { get; set; }
        internal string VPN { get; set; }
        internal string VPNUser { get; set; }
        internal string VPNPwd { get; set; }
        internal bool AutoLogin { get; set; }
        internal bool Remember { get; set; }
        internal bool StartVPN { get; set; }
        internal bool VPNCreds { get; set; }
    }
}
