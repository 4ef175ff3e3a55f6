using System;
using System.Configuration;
using Selmenex.Commons.SIP.Interop;
using VideoOS.Platform;

namespace Selmenex.Milestone.Sharing.Client
{
    /// <summary>
    /// The SIP controller that carries the talkgroups' audio. Its class is named by the host's
    /// configuration (appSettings "SipController": the COM server's ProgID, or a type name).
    /// </summary>
    public sealed partial class ShareSidePanelPlugin
    {
        /// <summary>
        /// Creates and starts the controller on the given local address, then dials an address
        /// that arrived before it existed. SipInitialized tells the outcome.
        /// </summary>
        internal void SipInitialize(string localIp)
        {
            lock (sipLock)
            {
                try
                {
                    if (sipController == null)
                    {
                        string name = ConfigurationManager.AppSettings["SipController"];
                        sipController = (IController)Activator.CreateInstance(Type.GetType(name) ?? Type.GetTypeFromProgID(name, true));
                        sipEvents = (_IControllerEvents_Event)sipController;
                        sipEvents.InviteStateChanged += SipEvents_InviteStateChanged;
                        sipEvents.AudioStateChanged += SipEvents_AudioStateChanged;
                        sipController.Create();
                    }
                    if (!sipController.Running) sipController.Start(localIp);
                    SipInitialized = true;
                    if (remoteSipAddress != null)
                    {
                        sipController.StartCall(remoteSipAddress);
                        remoteSipAddress = null;
                    }
                }
                catch (Exception e)
                {
                    EnvironmentManager.Instance.Log(true, nameof(SipInitialize), e.ToString());
                    SipInitialized = false;
                }
            }
        }

        /// <summary>
        /// Ends a call, stops and releases the controller. Calling it again does nothing.
        /// </summary>
        internal void SipShutdown()
        {
            lock (sipLock)
            {
                if (sipController == null) return;
                try
                {
                    if (sipController.InCall > 0) sipController.StopCall();
                    if (sipController.Running) sipController.Stop();
                    sipController.Destroy();
                    sipEvents.InviteStateChanged -= SipEvents_InviteStateChanged;
                    sipEvents.AudioStateChanged -= SipEvents_AudioStateChanged;
                }
                catch (Exception e)
                {
                    EnvironmentManager.Instance.Log(true, nameof(SipShutdown), e.ToString());
                }
                sipController = null;
                sipEvents = null;
                remoteSipAddress = null;
                inviteState = -1;
                SipInitialized = null;
            }
        }
    }
}
