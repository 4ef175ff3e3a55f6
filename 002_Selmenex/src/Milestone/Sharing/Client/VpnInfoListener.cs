using System;
using Selmenex.Vpn.Controller;
using VideoOS.Platform;

namespace Selmenex.Milestone.Sharing.Client
{
    /// <summary>
    /// Maps VPN errors and status changes to user-facing text and forwards both to the supplied
    /// callbacks.
    /// </summary>
    internal class VpnInfoListener : IVpnInfoListener
    {
        private Action<VpnError, string> onError;
        private Action<VpnStatus, string> onStatus;

        public VpnInfoListener(Action<VpnError, string> errorCallback, Action<VpnStatus, string> statusCallback)
        {
            onError = errorCallback;
            onStatus = statusCallback;
        }

        /// <summary>
        /// Only the listed errors reach the error callback; any other value returns without
        /// notifying anyone.
        /// </summary>
        public void OnVpnError(VpnError vpnError)
        {
            string message;
            switch (vpnError)
            {
                case VpnError.InstanceAlreadyRunning:
                    message = "Another instance of the Cisco AnyConnect client is running.\nPlease stop the client before logging in to Selmenex.";
                    break;
                case VpnError.ConnectionFailed:
                    message = "Connection to the VPN failed. Please try again.";
                    break;
                case VpnError.CommunicationError:
                    message = "The VPN can not connect, possibly because the VPN URL is incorrect.";
                    break;
                case VpnError.InvalidCredentials:
                    message = "Logging in to the VPN failed. Your server URL or credentials or VPN URL or credentials may be invalid.";
                    break;
                case VpnError.ConnectionUnavailable:
                    message = "The VPN is not available at this time.";
                    break;
                case VpnError.HostnameConnectFailed:
                    // The same error is worded differently depending on whether a log-on is in
                    // progress, because outside a log-on the host name is not the likely cause.
                    if (ShareSidePanelPlugin.LogOnBusy)
                    {
                        message = "Error logging in to the VPN, possibly due to a bad VPN host name. " +
                            "If you are not using VPN credentials, this might also be due to a bad server " +
                            "host name.";
                    }
                    else
                    {
                        message = "VPN failure from unknown cause.";
                    }
                    break;
                case VpnError.TimeoutAuthenticatingCredentials:
                    message = "Timed out authenticating VPN credentials.";
                    break;
                case VpnError.ProcessStartFailed:
                    message = "The Cisco AnyConnect client failed to start.";
                    break;
                case VpnError.TimeoutConnecting:
                    message = "Timed out while attempting to connect to the VPN.";
                    break;
                default:
                    return;
            }

            // Either callback may be null; the null-conditional call then skips notification
            // instead of throwing.
            onError?.Invoke(vpnError, message);
        }

        /// <summary>
        /// Status values outside the listed cases are ignored, so the status callback fires only
        /// for these six states.
        /// </summary>
        public void OnVpnStatusChange(VpnStatus vpnStatus)
        {
            string message;
            switch (vpnStatus)
            {
                case VpnStatus.Connected:
                    message = "VPN Connected";
                    break;
                case VpnStatus.Connecting:
                    message = "VPN Connecting";
                    break;
                case VpnStatus.Disconnected:
                    message = "VPN Disconnected";
                    break;
                case VpnStatus.Downloading:
                    message = "VPN Downloading";
                    break;
                case VpnStatus.Reconnecting:
                    message = "VPN Reconnecting";
                    break;
                case VpnStatus.Updating:
                    message = "VPN Updating";
                    break;
                default:
                    return;
            }

            onStatus?.Invoke(vpnStatus, message);
        }
    }
}
