/*
 * Translates VPN controller error and status codes into user-facing text and passes each code with
 * its text to callbacks supplied at construction. Either callback may be null, and the
 * null-conditional calls then drop the event. Codes without a case here produce no callback at
 * all. The VPN_NO_GATEWAY text depends on the static ShareSidePanelPlugin.LogOnBusy flag at the
 * moment the error arrives.
 */
using System;
using Selmenex.Vpn.Controller;
using VideoOS.Platform;

namespace Selmenex.Milestone.Sharing.Client
{
    internal class VpnInfoListener : IVpnInfoListener
    {
        /// <summary>
        /// Receives the error code together with the message chosen for it; may be null.
        /// </summary>
        private Action<VpnError, string> onError;
        private Action<VpnStatus, string> onStatus;

        public VpnInfoListener(Action<VpnError, string> errorCallback, Action<VpnStatus, string> statusCallback)
        {
            onError = errorCallback;
            onStatus = statusCallback;
        }

        /// <summary>
        /// Picks one message per known error; any other value returns early, so onError is not
        /// called for it.
        /// </summary>
        public void OnVpnError(VpnError vpnError)
        {
            // Assigned in every case that reaches the callback, since the default branch returns
            // before it is read.
            string message;
            switch (vpnError)
            {
                case VpnError.VPN_ALREADY_RUNNING:
                    message = "Another instance of the Cisco AnyConnect client is running.\nPlease stop the client before logging in to Selmenex.";
                    break;
                case VpnError.VPN_FAILED_TRY_AGAIN:
                    message = "Connection to the VPN failed. Please try again.";
                    break;
                case VpnError.GENERAL_ERROR:
                    message = "The VPN can not connect, possibly because the VPN URL is incorrect.";
                    break;
                case VpnError.VPN_LOGIN_FAILED:
                    message = "Logging in to the VPN failed. Your server URL or credentials or VPN URL or credentials may be invalid.";
                    break;
                case VpnError.VPN_NOT_AVAILABLE:
                    message = "The VPN is not available at this time.";
                    break;
                case VpnError.VPN_NO_GATEWAY:
                    // While a logon is in progress, the missing-gateway error is reported as a
                    // likely bad VPN or server host name; otherwise its cause is reported as
                    // unknown.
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
                case VpnError.VPN_AUTHENTICATION_TIMEOUT:
                    message = "Timed out authenticating VPN credentials.";
                    break;
                case VpnError.VPN_CLI_NOT_STARTED:
                    message = "The Cisco AnyConnect client failed to start.";
                    break;
                case VpnError.VPN_CONNECTION_TIMEOUT:
                    message = "Timed out while attempting to connect to the VPN.";
                    break;
                // Unlisted error codes are dropped silently rather than reported with a generic
                // text.
                default:
                    return;
            }

            onError?.Invoke(vpnError, message);
        }

        /// <summary>
        /// Follows the same pattern as OnVpnError: known statuses map to short labels, and others
        /// return without calling onStatus.
        /// </summary>
        public void OnVpnStatusChange(VpnStatus vpnStatus)
        {
            string message;
            switch (vpnStatus)
            {
                case VpnStatus.CONNECTED:
                    message = "VPN Connected";
                    break;
                case VpnStatus.CONNECTING:
                    message = "VPN Connecting";
                    break;
                case VpnStatus.DISCONNECTED:
                    message = "VPN Disconnected";
                    break;
                case VpnStatus.DOWNLOADING_UPDATE:
                    message = "VPN Downloading";
                    break;
                case VpnStatus.RECONNECTING:
                    message = "VPN Reconnecting";
                    break;
                case VpnStatus.PERFORMING_UPDATE:
                    message = "VPN Updating";
                    break;
                default:
                    return;
            }

            // For example, VpnStatus.CONNECTED reaches onStatus as the pair (CONNECTED, "VPN
            // Connected").
            onStatus?.Invoke(vpnStatus, message);
        }
    }
}
