/*
 * Serves as the session listener for the sharing client, writing most session events to the trace
 * output. A few events also act on the shared side-panel plugin: a received SIP address starts a
 * call, status changes go to the optional status display, and a disconnect tears down the call
 * and, unless the user asked for it, the panel as well.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using VideoOS.Platform;

namespace Selmenex.Milestone.Sharing.Client
{
    /// <summary>
    /// Test Session Listener, logs some stuff, hopefully unintrusively
    /// </summary>
    public class SessionEavesdropper : Commons.Listeners.ISessionListener, IDisposable
    {
        Process microsip;
        IStatusDisplay statDisplay;

        /// <summary>
        /// Constructor
        /// </summary>
        internal SessionEavesdropper(IStatusDisplay display)
        {
            // The display may be null; OnStatusChange then drops status updates.
            this.statDisplay = display;
        }

        /// <summary>
        /// Dispose pattern...
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void OnCanceledInvite(string incidentId)
        {
            Trace.WriteLine("Test Listener heard onCanceledInview, " + incidentId);
        }

        public void OnConduitControlAssociation(Commons.Xml.Message.ConduitControlAssociationStatus conduit)
        {
            Trace.WriteLine("Test Listener heard OnConduiControlAssociation for conduit " + conduit);
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303", Justification = "used for logging")]
        public void OnDisconnect(Commons.DisconnectReason reason, string suggestedMessage)
        {
            EnvironmentManager.Instance.Log(nameof(SessionEavesdropper), false, "OnDisconnect",
                       $"Test Listener heard disconnect, reason = {reason}, message = {suggestedMessage}");

            // The SIP call is ended and shut down on every disconnect, before the message is
            // checked, so even a user-requested disconnect stops the call.
            ShareSidePanelPlugin.Instance.SipEndCall();
            ShareSidePanelPlugin.Instance.SipShutdown();

            // This is an exact, case-sensitive match. Any other wording takes the log-off and
            // teardown path.
            if (suggestedMessage != "User requested disconnection")
            {
                // Notifies only when the account was taken elsewhere and the disconnect is
                // the server's message (EPSW_MESSAGE).
                if (suggestedMessage.Contains("connected from elsewhere") && reason == Commons.DisconnectReason.EPSW_MESSAGE) // account taken while user logged in here
                {
                    // Task.Run keeps the notification off the calling thread, so LogOff and
                    // UninitializePanel go ahead without waiting for it.
                    System.Threading.Tasks.Task.Run(() => ShareSidePanelPlugin.TakenNotification());
                }
                ShareSidePanelPlugin.LogOff();
                ShareSidePanelPlugin.UninitializePanel();
            }
        }

        public void OnInvite(Commons.Xml.Message.Client.Invitation invitation)
        {
            Trace.WriteLine($"Test Listener heard Invitation, Name = {invitation?.Incident?.IncidentNetName}, Endpoint = {invitation?.InvitingEndpoint?.EndpointId}");
        }

        public void OnMissedInvite(string incidentId)
        {
            Trace.WriteLine("Test Listener missed an invite for incident " + incidentId);
        }

        public void OnReconnected()
        {
            Trace.WriteLine("Test Listener: onReconnected");
        }

        public void OnReconnecting()
        {
            Trace.WriteLine("Test Listener: onReconnecting");
        }

        public void OnSipAddrReceived(Commons.Xml.Message.Client.SipAddrReceived message)
        {
            Trace.WriteLine($"Test Listener: onSipAddrReceived ({message.SipUri}).");
            // The URI is passed to the plugin unchanged.
            ShareSidePanelPlugin.Instance.SipStartCall(message.SipUri);
        }

        public void OnStatusChange(Commons.SessionStatus status)
        {
            // Only the latest status is handed to the display; nothing is queued.
            if (statDisplay != null)
                statDisplay.Status = status;
        }
        public void OnUserMessage(Commons.Xml.Message.UserMessage message)
        {
            Trace.WriteLine("Test Listener: onUserMessage");
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                microsip?.Dispose();
            }
        }
    }
}
