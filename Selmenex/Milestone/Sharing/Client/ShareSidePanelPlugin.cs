/*
 * Adds a sidebar panel to the live workspace that logs a user on to a remote session service,
 * optionally through a VPN, and runs SIP calls over the resulting address. Init reads the saved
 * options and, when AutoLogin is set, runs LogOn on a worker task. LogOn connects the VPN,
 * initializes SIP, opens the session and waits for it to reach CONNECTED. LogOff undoes those
 * steps, and any failure inside LogOn calls it. The static Session, vpnClient, busy flags and
 * Instance are shared by every static entry point, so Init must have set Instance before those
 * entry points run.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Selmenex.Commons;
using Selmenex.Commons.Data;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Service;
using Selmenex.Commons.Session;
using Selmenex.Commons.SIP.Interop;
using Selmenex.Commons.Xml;
using Selmenex.Util;
using Selmenex.Vpn.Controller;
using Selmenex.Milestone.Sharing.Properties;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace Selmenex.Milestone.Sharing.Client
{
    public sealed partial class ShareSidePanelPlugin : SidePanelPlugin, IDisposable, IIncidentListener
    {
        /// <summary>
        /// Set in Init and dereferenced without checks by LogOn, LogOff, InitializePanel and
        /// TakenNotification, so those fail if Init has not run.
        /// </summary>
        public static ShareSidePanelPlugin Instance { get; private set; }
        public override Guid Id => ShareDefinition.ShareSidePanel;
        public override string Name => Resources.PluginName;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Overrides of 3rd-party methods have fixed signatures.")]
        public override List<SidePanelPlaceDefinition> SidePanelPlaceDefinitions => new List<SidePanelPlaceDefinition> { new SidePanelPlaceDefinition { WorkSpaceId = ClientControl.LiveBuildInWorkSpaceId, WorkSpaceStates = new List<WorkSpaceState> { WorkSpaceState.Normal } } };

        /// <summary>
        /// Static and shared by all logon and logoff paths; LogOff sets it to null, and it stays
        /// null until the next successful connect.
        /// </summary>
        internal static IEPSession Session { get; private set; } = null;
        /// <summary>
        /// Reentrancy guard: a LogOff that is reached again while one is already running (for
        /// example from LogOn's failure paths) returns at once.
        /// </summary>
        internal static bool LogOffBusy { get; set; } = false;
        internal static bool LogOnBusy { get; set; } = false;
        /// <summary>
        /// Null until SIP has been set up once; LogOn treats only an explicit false as failure.
        /// </summary>
        internal bool? SipInitialized { get; set; } = null;

        private static IVpnClient vpnClient;
        private ShareSidePanelUserControl userControl;
        private readonly VpnInfoListener vpnListener;
        private IController sipController;
        private _IControllerEvents_Event sipEvents;
        private string remoteSipAddress;
        private object sipLock = new object();
        /// <summary>
        /// Holds the last value reported by the invite-state event and starts at -1 before any
        /// event; it is read only for logging.
        /// </summary>
        private int inviteState = -1;

        public ShareSidePanelPlugin() => vpnListener = new VpnInfoListener(OnVpnError, OnVpnStatus);

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303", Justification = "used for logging")]
        public override void Init()
        {
            var bitness = Environment.Is64BitProcess ? 64 : 32;
            EnvironmentManager.Instance.Log(false, $"{nameof(ShareSidePanelPlugin)}.{nameof(Init)}", $"The Selmenex Side Panel Plugin is initializing, {bitness}-bit");
            Instance = this;
            // Missing options give defaults, but a boolean attribute whose text is not True or
            // False makes bool.Parse throw here.
            var props = GetLogonProps();
            if (props?.AutoLogin == true)
            {
                var server = ValidateUri(props.Server, false);
                if (server == null) return;
                props.Server = server.AbsoluteUri;
                // The VPN text is only validated here and is not rewritten; a bad VPN address
                // stops auto-login only when StartVPN is set.
                if (props.StartVPN && (ValidateUri(props.VPN, true) == null)) return;
                // Exceptions from LogOn reach this thread wrapped in an AggregateException; only
                // the first inner exception is logged and shown.
                var task = System.Threading.Tasks.Task.Run(() => LogOn(props, vpnListener, null));
                // Waits at most 180000 ms, three minutes; if the wait times out, Wait returns
                // false and Init returns with the logon still running.
                try { task.Wait(180000); } catch (AggregateException e)
                {
                    EnvironmentManager.Instance.Log("Selmenex Side Panel Plugin", true, "LogOn", e.InnerExceptions[0].Message);
                    EnvironmentManager.Instance.ExceptionDialog(nameof(ShareSidePanelPlugin), "Selmenex Login", e.InnerExceptions[0]);
                }
            }
        }

        /// <summary>
        /// Close and Dispose both call LogOff; a second call finds Session and vpnClient already
        /// null and does nothing but toggle the guard.
        /// </summary>
        public override void Close() => LogOff();

        public override SidePanelUserControl GenerateUserControl()
        {
            userControl = new ShareSidePanelUserControl();
            return userControl;
        }

        public void Dispose()
        {
            LogOff();
            userControl?.Dispose();
        }

        /// <summary>
        /// The true flag tells ConditionalRefresh that the incident was added, and false is passed
        /// on removal; nothing happens before the panel control exists.
        /// </summary>
        public void OnIncidentAdded(Incident incident) => userControl?.ConditionalRefresh(incident, true);

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303", Justification = "used for logging")]
        public void OnIncidentRemoved(Incident incident)
        {
            if (incident == null)
            {
                EnvironmentManager.Instance.Log(true, "OnIncidentRemoved", "Received a null incident.");
                return;
            }

            EnvironmentManager.Instance.Log(false, "OnIncidentRemoved", "Received a non-null incident.");
            userControl?.ConditionalRefresh(incident, false);
        }

        internal static LogonProps GetLogonProps()
        {
            // StartVPN defaults to true when the attribute is absent; every other field keeps its
            // type default.
            LogonProps ret = new LogonProps() { StartVPN = true };
            var node = Configuration.Instance.GetOptionsConfiguration(ShareDefinition.ShareOptionsDialog, true);
            if (node != null)
            {
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    // Attribute names are matched exactly and unknown names are ignored; the
                    // stored VPN password attribute is named VPNPsw.
                    switch (attribute.LocalName)
                    {
                        case "Server": ret.Server = attribute.Value; break;
                        case "AutoLogin": ret.AutoLogin = bool.Parse(attribute.Value); break;
                        case "User": ret.User = attribute.Value; break;
                        case "Password": ret.Password = Unprotect(attribute.Value); break;
                        case "Remember": ret.Remember = bool.Parse(attribute.Value); break;
                        case "VPN": ret.VPN = attribute.Value; break;
                        case "StartVPN": ret.StartVPN = bool.Parse(attribute.Value); break;
                        case "VPNCreds": ret.VPNCreds = bool.Parse(attribute.Value); break;
                        case "VPNUser": ret.VPNUser = attribute.Value; break;
                        case "VPNPsw": ret.VPNPwd = Unprotect(attribute.Value); break;
                    }
                }
            }
            return ret;
        }

        internal static void SaveLogonProps(LogonProps props)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement element = doc.CreateElement("properties");
            doc.AppendChild(element);
            element.SetAttribute("Server", props.Server);
            element.SetAttribute("AutoLogin", props.AutoLogin.ToString());
            element.SetAttribute("User", props.User);
            element.SetAttribute("Remember", props.Remember.ToString());
            element.SetAttribute("VPN", props.VPN);
            element.SetAttribute("StartVPN", props.StartVPN.ToString());
            element.SetAttribute("VPNCreds", props.VPNCreds.ToString());
            element.SetAttribute("VPNUser", props.VPNUser);
            // Passwords are written only when Remember is set, protected for the current user.
            // Otherwise they are left out of the new document, so they do not survive the save.
            if (props.Remember)
            {
                element.SetAttribute("Password", Protect(props.Password));
                element.SetAttribute("VPNPsw", Protect(props.VPNPwd));
            }

            Configuration.Instance.SaveOptionsConfiguration(ShareDefinition.ShareOptionsDialog, true, doc);
        }

        /// <summary>
        /// Uses Windows DPAPI bound to the current user and Base64-encodes the result, so only the
        /// same Windows account can read the value back; null stays null.
        /// </summary>
        private static string Protect(string value)
        {
            return value == null ? null : Convert.ToBase64String(
                ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// A value stored before passwords were protected is read as it stands.
        /// </summary>
        private static string Unprotect(string value)
        {
            try
            {
                return Encoding.UTF8.GetString(
                    ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException)
            {
                return value;
            }
        }

        internal static void LogOn(LogonProps props, IVpnInfoListener vpnListener, IStatusDisplay displayer)
        {
            using (new LoginBusy())
            {
                // props.Server must already be an absolute URI, which Init ensures through
                // ValidateUri; otherwise this constructor throws.
                Uri uri = new Uri(props.Server);
                if ((!string.IsNullOrEmpty(props.VPN)) && props.StartVPN)
                {
                    var connectionSettings = props.VPNCreds ?
                        new VpnConnectionSettings(props.VPNUser, props.VPNPwd, props.VPN) :
                        new VpnConnectionSettings(props.User + "@" + uri.Host + uri.AbsolutePath, StringHash.ToHex(props.Password), props.VPN);

                    // vpnClient is static and is replaced on each logon that starts the VPN.
                    vpnClient = VpnClientFactory.create(LogFactory.CreateType);
                    vpnClient.addVpnInfoListener(vpnListener);
                    var connected = false;
                    try { connected = vpnClient.connect(connectionSettings); }
                    catch (Exception)
                    {
                        // LogOff tears down the half-built state, and the original exception is
                        // then rethrown to the caller.
                        LogOff();
                        throw;
                    }
                    // LogOff sets the static vpnClient to null, so a LogOff that runs while
                    // connect is in progress leaves it null here, and the logon then stops without
                    // a session.
                    if (vpnClient != null)
                    {
                        // connect must report success and the status must also read CONNECTED; any
                        // other status aborts the logon.
                        if (connected && (vpnClient.getStatus() == VpnStatus.CONNECTED))
                            System.Diagnostics.Trace.WriteLine("VPN is CONNECTED.");
                        else
                        {
                            System.Diagnostics.Trace.WriteLine($"VPN is not CONNECTED, it's {vpnClient.getStatus()}");
                            LogOff();
                            return;
                        }
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("VPN client has been destroyed.");
                        return;
                    }
                }

                // With a connected VPN, SIP is bound to the VPN client's IPv4 address before the
                // session opens. Without one, ip stays null and SIP is bound to the session's
                // local address after connecting.
                var ip = vpnClient?.ClientIPv4?.ToString();
                if (ip != null)
                {
                    Instance.SipInitialize(ip);
                    if (Instance.SipInitialized == false) { LogOff(); return; }
                }

                // The listeners receive Instance, and the session listener receives the displayer,
                // which may be null.
                var loginMgr = new LoginImplBuilder
                {
                    Role = Role.ANY,
                    ApiErrorListener = new GlobalApiErrorListener(Instance),
                    InitialMessageListeners = new List<IXmlMessageEventListener> { new TestListener(Instance) },
                    SessionListener = new SessionEavesdropper(displayer)
                }.createLoginImpl();
                try
                {
                    Session = loginMgr.connect(props.User, props.Password, uri?.ToString());
                    // Registers the plugin for incident callbacks, which forward incidents to the
                    // panel control.
                    Session.IncidentManager.addIncidentCallback(Instance);
                }
                catch (Exception) { LogOff(); throw; }

                // This second SipInitialize call runs only when no VPN address was available; the
                // check that follows covers both paths.
                if (ip == null) Instance.SipInitialize(Session.LocalAddress.ToString());
                if (Instance.SipInitialized == false) { LogOff(); return; }

                // A session still in AUTHENTICATING or CONNECTING gets 8 polls of 500 ms, about 4
                // seconds, to reach CONNECTED. After that the login is abandoned with
                // LOGIN_PROCESS_FAILURE.
                if (Session.SessionStatus == SessionStatus.AUTHENTICATING || Session.SessionStatus == SessionStatus.CONNECTING)
                {
                    for (var i = 0; i < 8; ++i)
                    {
                        if (Session.SessionStatus == SessionStatus.CONNECTED) break;
                        Thread.Sleep(500);
                    }
                    if (Session.SessionStatus != SessionStatus.CONNECTED)
                    {
                        LogOff();
                        throw new LoginException(LoginException.LOGIN_PROCESS_FAILURE, "The login timed out in the CONNECTING state.");
                    }
                }
                else if (Session.SessionStatus != SessionStatus.CONNECTED)
                {
                    LogOff();
                    throw new LoginException(LoginException.LOGIN_PROCESS_FAILURE, "The login failed.");
                }

                // A null displayer means the caller wants no status text, as with auto-login from
                // Init.
                if (displayer == null) return;
                displayer.Display(SessionStatus.CONNECTED.ToString());
            }
        }

        internal static void LogOff()
        {
            // The flag is a plain field with no lock, so it guards against reentry on the same
            // path rather than against concurrent threads.
            if (LogOffBusy) return;
            LogOffBusy = true;
            if (Session != null && (Session.SessionStatus != SessionStatus.DISCONNECTED))
            {
                try
                {
                    // SIP is shut down before the session so that no call remains on an address
                    // that is going away.
                    Instance.SipShutdown();
                    Session.shutdown();
                }
                catch (Exception e) { EnvironmentManager.Instance.Log(true, $"{nameof(Selmenex)} Shutdown", e.ToString()); }
            }
            else if (Session != null)
            {
                // A session that is already disconnected still had SIP bound to its address.
                Instance.SipShutdown();
            }
            // Session is cleared in every case, including after a failed shutdown.
            Session = null;

            if (vpnClient != null)
            {
                try
                {
                    // SipShutdown is called again here because SIP may be bound to the VPN address
                    // even when no session was ever created.
                    Instance.SipShutdown();
                    vpnClient.disconnect();
                    // vpnClient is cleared only if disconnect succeeds; after an exception the old
                    // client remains and the next LogOff tries it again.
                    vpnClient = null;
                }
                catch (Exception e) { EnvironmentManager.Instance.Log(true, $"{nameof(Selmenex)} VPN Shutdown", e.ToString()); }
            }
            LogOffBusy = false;
        }

        /// <summary>
        /// Blocks, polling every 100 ms, while the session is CONNECTING, with no upper bound.
        /// Returns false when there is no session or the session never reached CONNECTED.
        /// </summary>
        internal static bool InitializePanel()
        {
            if (Session != null)
            {
                while (Session.SessionStatus == SessionStatus.CONNECTING) Thread.Sleep(100);
                if (Session.SessionStatus == SessionStatus.CONNECTED)
                {
                    // Requires the panel control to exist, meaning GenerateUserControl has run;
                    // the result of PanelSetup is returned to the caller.
                    return Instance.userControl.PanelSetup();
                }
            }
            return false;
        }

        /// <summary>
        /// Like InitializePanel, this assumes Instance and its control exist.
        /// </summary>
        internal static void UninitializePanel() => Instance.userControl.PanelTeardown();

        internal static Uri ValidateUri(string subject, bool vpn)
        {
            string url;
            if (!subject.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !subject.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) url = "http://" + subject;
            else url = subject;

            Uri ret;
            // An address carrying user info, such as "user:pw@host", is rejected so that
            // credentials never travel inside the URI. The error box is shown on the calling
            // thread.
            if (!Uri.TryCreate(url, UriKind.Absolute, out ret) || (!string.IsNullOrWhiteSpace(ret.UserInfo)))
            {
                MessageBox.Show(vpn ? Resources.BadVPNUri : Resources.BadServerUri, Resources.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error); return null;
            }
            return ret;
        }

        internal static void TakenNotification()
        {
            var message = "You have been logged out of the Selmenex Plugin because you have logged in elsewhere.\nYou may log in again from the Selmenex tab of the Options dialog.";
            // A panel whose window was never created cannot take BeginInvoke; the box is shown
            // directly then.
            if (Instance.userControl != null && Instance.userControl.IsHandleCreated)
            {
                Instance.userControl.BeginInvoke(new Action(() => { MessageBox.Show(Instance.userControl, message, Resources.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information); }));
                return;
            }
            MessageBox.Show(message, Resources.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        internal void SipStartCall(string remoteIP)
        {
            lock (sipLock)
            {
                // Before a SIP controller exists, the address is only stored in remoteSipAddress
                // and no call is started; the lock keeps this consistent with controller setup.
                if (sipController == null) remoteSipAddress = remoteIP;
                else sipController.StartCall(remoteIP);
            }
        }

        internal void SipEndCall()
        {
            lock (sipLock)
            {
                if (sipController != null)
                {
                    // An InCall value above 1 gets a 100 ms pause before being checked again; the
                    // call is stopped whenever the value is still above 0.
                    if (sipController.InCall > 1) System.Threading.Thread.Sleep(100);
                    if (sipController.InCall > 0) sipController.StopCall();
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303", Justification = "used for logging")]
        internal void SipMuteCall(bool mute)
        {
            // A missing controller counts as 0, so muting is attempted only when InCall is exactly
            // 1. Any other value is logged as an error together with the current invite state.
            var mutingCode = sipController?.InCall ?? 0;
            if (mutingCode == 1)
            {
                if (mute) sipController.MuteCall();
                else sipController.UnmuteCall();

                EnvironmentManager.Instance.Log($"{nameof(ShareSidePanelPlugin)}", false, nameof(SipMuteCall), $"The call was {(mute ? "" : "un")}muted.");
            }
            else EnvironmentManager.Instance.Log($"{nameof(ShareSidePanelPlugin)}", true, nameof(SipMuteCall), $"Tried to change muting when not in a call. Invite State = {inviteState}, In Call = {sipController?.InCall}.");
        }

        /// <summary>
        /// The message box is shown on a thread-pool task, so the VPN client's callback returns
        /// without waiting for the user. It is owned by the panel only when the panel's window
        /// handle exists.
        /// </summary>
        private void OnVpnError(VpnError err, string text) => System.Threading.Tasks.Task.Run(() =>
        {
            if ((userControl != null) && userControl.IsHandleCreated) MessageBox.Show(userControl, Resources.VPNFailure + text, Resources.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            else MessageBox.Show(Resources.VPNFailure + text, Resources.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        });
        private void OnVpnStatus(VpnStatus status, string text) { }
        private void SipEvents_InviteStateChanged(int newState)
        {
            System.Diagnostics.Trace.WriteLine($"New Invite state is {newState}");
            inviteState = newState;
        }
        private void SipEvents_AudioStateChanged(int newState) => System.Diagnostics.Trace.WriteLine($"New Audio state is {newState}");
    }

    /// <summary>
    /// Used in a using block so that LogOnBusy is reset on every exit from LogOn, including early
    /// returns and thrown exceptions.
    /// </summary>
    internal class LoginBusy : IDisposable
    {
        internal LoginBusy() => ShareSidePanelPlugin.LogOnBusy = true;
        public void Dispose() => ShareSidePanelPlugin.LogOnBusy = false;
    }
}
