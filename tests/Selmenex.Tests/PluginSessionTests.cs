using System;
using System.Collections.Generic;
using ApplicationSettingsBase = System.Configuration.ApplicationSettingsBase;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Selmenex.Commons;
using Selmenex.Commons.Session;
using Selmenex.Milestone.Sharing;
using Selmenex.Milestone.Sharing.Client;
using Selmenex.Milestone.Sharing.Properties;
using Selmenex.Stubs.SipController;
using Selmenex.Stubs.SmartClientHost;
using Selmenex.Vpn.Controller;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using Message = VideoOS.Platform.Messaging.Message;
using Xunit;

namespace Selmenex.Tests
{
    /// <summary>
    /// The plug-in's jobs from its own controls, in the host stand-in, against the server, VPN
    /// CLI and SIP controller stand-ins, on the one Windows Forms thread.
    /// </summary>
    [Collection("Database")]
    public class PluginSessionTests : IDisposable
    {
        private readonly ServerStandIn mStandIn = new ServerStandIn();
        /// <summary>
        /// The share items this test created, kept so Dispose can delete them from the
        /// configuration.
        /// </summary>
        private readonly List<Item> mShares = new List<Item>();
        /// <summary>
        /// Stays null when a test fails before opening the host, which is why Dispose closes it
        /// with "?.".
        /// </summary>
        private HostWindow mWindow;

        public PluginSessionTests()
        {
            // The VPN controller's Settings class is reached by name through reflection, and its
            // WinCiscoExe86 entry is set to "./vpncli.exe".
            var vpnSettings = (ApplicationSettingsBase)typeof(IVpnClient).Assembly
                .GetType("Selmenex.Vpn.Controller.Properties.Settings").GetProperty("Default").GetValue(null);
            vpnSettings["WinCiscoExe86"] = "./vpncli.exe";
        }

        public void Dispose()
        {
            // Cleanup runs on the Forms thread, like the tests. LogOff comes before the window
            // closes. Saving empty LogonProps clears AutoLogin, so the next test's OpenHost does
            // not sign in by itself as it does in SignsInByItselfWhenAskedTo.
            WinFormsThread.Run(() =>
            {
                ShareSidePanelPlugin.LogOff();
                mWindow?.Close();
                foreach (Item share in mShares) Configuration.Instance.DeleteItemConfiguration(ShareDefinition.SharePluginId, share);
                ShareSidePanelPlugin.SaveLogonProps(new LogonProps());
            });
            mStandIn.Dispose();
        }

        /// <summary>
        /// Opens the host with shares of its cameras: label, talkgroup, in this order.
        /// </summary>
        private void OpenHostWithShares(params (string camera, string label, string talkgroup)[] shares)
        {
            mWindow = PluginTests.OpenHost();
            var manager = mWindow.ItemManager;
            foreach (var (camera, label, talkgroup) in shares)
            {
                // Single throws unless exactly one camera has this name.
                Item cameraItem = Configuration.Instance.GetItemsByKind(Kind.Camera).Single(c => c.Name == camera);
                Item share = manager.CreateItem(cameraItem, new FQID(ShareDefinition.ShareKind, Guid.NewGuid()));
                // The new item is loaded into the admin page first, its label and talkgroup boxes
                // are filled, and only then is the control validated and saved.
                manager.FillUserControl(manager.GetItem(share.FQID));
                PluginTests.Find<TextBox>(mWindow.AdminPage, "textCameraLabel").Text = label;
                PluginTests.Find<TextBox>(mWindow.AdminPage, "textTalkgroupName").Text = talkgroup;
                manager.ValidateAndSaveUserControl();
                mShares.Add(share);
            }
        }

        private T Options<T>(string name) where T : Control => PluginTests.Find<T>(mWindow.OptionsPage, name);

        private void EnterSignIn(string user, string password, string vpn = null)
        {
            Options<TextBox>("serverUriText").Text = mStandIn.Server.LoginAddress;
            Options<TextBox>("userNameText").Text = user;
            Options<TextBox>("passwordText").Text = password;
            // Passing no VPN address leaves the VPN box unchecked and its text empty.
            Options<CheckBox>("checkStartVpn").Checked = vpn != null;
            Options<TextBox>("textVpn").Text = vpn ?? "";
        }

        private bool SignedIn()
        {
            // Sign-in counts as done once the login button shows the logout text. The method
            // returns false if this does not happen before PumpUntil gives up.
            return WinFormsThread.PumpUntil(() => Options<Button>("buttonLogin").Text == Resources.LogoutButton);
        }

        private List<CameraTile> Tiles()
        {
            // Cast throws if the panel holds any control that is not a CameraTile.
            return PluginTests.Find<FlowLayoutPanel>(mWindow.SidePanel, "mainPanel").Controls.Cast<CameraTile>().ToList();
        }

        private static void Raise(Control control, string handler, EventArgs e)
        {
            // OnMouseDown and the other handlers are protected on Control, so they are found with
            // NonPublic | Instance and invoked with the given arguments.
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        /// <summary>
        /// A single left click at (5, 5) with no wheel movement.
        /// </summary>
        private static MouseEventArgs Left => new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);

        private List<Message> HostMessages(string id)
        {
            // The window's message list is copied while it is locked, so the caller filters a
            // snapshot.
            lock (mWindow.Messages) return mWindow.Messages.Where(m => m.MessageId == id).ToList();
        }

        [Fact]
        public void SignsInFromTheOptionsPageAndShowsTheTiles()
        {
            WinFormsThread.Run(() =>
            {
                // Of these four shares only "Pier" and "Gate N" appear as tiles after sign-in, as
                // checked below.
                OpenHostWithShares(("Pier 7", "Pier", "Pier Watch"), ("Harbor Gate North", "Gate N", "Harbor Ops"),
                    ("Harbor Gate South", "Gate S", "Fire Team"), ("Warehouse Roof", "Roof", "No Such Group"));
                EnterSignIn("bob", "wrong");
                // The message box catcher is set up before the click, so the refusal is captured
                // instead of blocking the thread.
                Func<string> refused = WinFormsThread.CatchMessageBox();
                Options<Button>("buttonLogin").PerformClick();
                Assert.True(WinFormsThread.PumpUntil(() => refused() != null));
                Assert.Equal(Resources.BadServerSpecs, refused());
                Assert.Null(ShareSidePanelPlugin.Session);

                EnterSignIn("bob", "bob-pw");
                // With checkPassword set, a reopened options page shows the password, but the
                // stored options XML does not contain it.
                Options<CheckBox>("checkPassword").Checked = true;
                Options<Button>("buttonLogin").PerformClick();
                Assert.True(SignedIn());
                Assert.Equal(SessionStatus.CONNECTED, ShareSidePanelPlugin.Session.SessionStatus);
                Assert.Equal(SessionStatus.CONNECTED.ToString(), Options<Label>("labelStatus").Text);
                Assert.Equal(new[] { "Pier|Pier Watch", "Gate N|Harbor Ops" },
                    Tiles().Select(t => t.labelCamera.Text + "|" + t.TalkgroupName));

                mWindow.OptionsPage.Close();
                var reopened = mWindow.Definition.OptionsDialogPlugins[0].GenerateUserControl();
                reopened.Init();
                Assert.Equal("bob-pw", PluginTests.Find<TextBox>(reopened, "passwordText").Text);
                Assert.DoesNotContain("bob-pw", Configuration.Instance.GetOptionsConfiguration(ShareDefinition.ShareOptionsDialog, true).OuterXml);
                Assert.Equal(Resources.LogoutButton, PluginTests.Find<Button>(reopened, "buttonLogin").Text);

                // Taking "Pier Watch" offline removes its tile, and bringing it back online
                // restores two tiles.
                mStandIn.Server.Tim.Offline("Pier Watch");
                Assert.True(WinFormsThread.PumpUntil(() => Tiles().Select(t => t.TalkgroupName).SequenceEqual(new[] { "Harbor Ops" })));
                mStandIn.Server.Tim.Online("Pier Watch");
                Assert.True(WinFormsThread.PumpUntil(() => Tiles().Count == 2));
                var refresh = PluginTests.Find<Button>(mWindow.SidePanel, "buttonRefresh");
                // The refresh button's text must fit inside the button's width.
                Assert.True(TextRenderer.MeasureText(refresh.Text, refresh.Font).Width < refresh.Width);
                refresh.PerformClick();
                Assert.Equal(2, Tiles().Count);

                // Clicking the button a second time signs out: the session is gone, the tiles are
                // cleared, SIP is stopped and the button reverts to the login text.
                Options<Button>("buttonLogin").PerformClick();
                Assert.Null(ShareSidePanelPlugin.Session);
                Assert.Empty(Tiles());
                Assert.False(SipControllerState.Current.Running);
                Assert.Equal(Resources.LoginButton, Options<Button>("buttonLogin").Text);
            });
        }

        [Fact]
        public void SignsInThroughTheVpnAndCallsTheSipAddress()
        {
            WinFormsThread.Run(() =>
            {
                OpenHostWithShares(("Harbor Gate North", "Gate N", "Harbor Ops"));
                EnterSignIn("bob", "bob-pw", "127.0.0.1");
                Options<Button>("buttonLogin").PerformClick();
                Assert.True(SignedIn());
                SipControllerState sip = SipControllerState.Current;
                Assert.Equal("127.0.0.2", sip.LocalIP);
                Assert.True(WinFormsThread.PumpUntil(() => sip.InCall == 1));
                Assert.Equal("sip:bob@127.0.0.1:5060", sip.RemoteIP);

                Options<Button>("buttonLogin").PerformClick();
                // Signing out ends the call and stops the SIP controller.
                Assert.Equal(0, sip.InCall);
                Assert.False(sip.Running);

                EnterSignIn("bob", "wrong", "127.0.0.1");
                Func<string> refused = WinFormsThread.CatchMessageBox();
                Options<Button>("buttonLogin").PerformClick();
                Assert.True(WinFormsThread.PumpUntil(() => refused() != null));
                // A wrong password through the VPN reports a VPN sign-in failure, returns the
                // status label to its default text and leaves no session.
                Assert.Contains("Logging in to the VPN failed", refused());
                Assert.True(WinFormsThread.PumpUntil(() => Options<Label>("labelStatus").Text == Resources.labelStatus));
                Assert.Null(ShareSidePanelPlugin.Session);
            });
        }

        [Fact]
        public void SignsInByItselfWhenAskedTo()
        {
            WinFormsThread.Run(() =>
            {
                // Saved props with AutoLogin set make OpenHost sign in without any click, which
                // the gateway's list of signed-in users confirms.
                ShareSidePanelPlugin.SaveLogonProps(new LogonProps
                {
                    Server = mStandIn.Server.LoginAddress, User = "bob", Password = "bob-pw", Remember = true, AutoLogin = true
                });
                mWindow = PluginTests.OpenHost();
                Assert.NotNull(ShareSidePanelPlugin.Session);
                Assert.Equal(SessionStatus.CONNECTED, ShareSidePanelPlugin.Session.SessionStatus);
                Assert.Contains("bob", mStandIn.Server.Gateway.SignedIn);
            });
        }

        [Fact]
        public void TilesTalkListenAndShowTheirCameras()
        {
            WinFormsThread.Run(() =>
            {
                OpenHostWithShares(("Harbor Gate North", "Gate N", "Harbor Ops"), ("Warehouse Roof", "Roof", "Dock Watch"));
                EnterSignIn("bob", "bob-pw");
                Options<Button>("buttonLogin").PerformClick();
                Assert.True(SignedIn(), "step 1");
                // The test waits for the SIP call before pressing push-to-talk, whose effect shows
                // on the call's Muted state.
                Assert.True(WinFormsThread.PumpUntil(() => SipControllerState.Current.InCall == 1), "step 2");
                CameraTile gate = Tiles()[0], roof = Tiles()[1];

                // Pressing PTT unmutes SIP and makes Bob the server's Talker, and releasing it
                // mutes SIP again and clears Talker.
                Raise(gate.buttonPTT, "OnMouseDown", Left);
                Assert.False(SipControllerState.Current.Muted);
                Assert.True(ServerStandIn.Eventually(() => mStandIn.Server.Data.Incident("tg-harbor-ops").Talker == "iws/Police/Bob"), "step 3");
                Raise(gate.buttonPTT, "OnMouseUp", Left);
                Assert.True(SipControllerState.Current.Muted);
                Assert.True(ServerStandIn.Eventually(() => mStandIn.Server.Data.Incident("tg-harbor-ops").Talker == null), "step 4");

                // A mouse-down on the first tile's camera label selects view item 0, and a
                // double-click on the second tile's label asks the host to open a floating window.
                Raise(gate.labelCamera, "OnMouseDown", Left);
                Assert.True(WinFormsThread.PumpUntil(() => HostMessages(MessageId.SmartClient.SetSelectedViewItemCommand)
                    .Any(m => ((SetSelectedViewItemData)m.Data).LayoutIndex == 0)), "step 5");
                Raise(roof.labelCamera, "OnDoubleClick", EventArgs.Empty);
                Assert.True(WinFormsThread.PumpUntil(() => HostMessages(MessageId.SmartClient.MultiWindowCommand)
                    .Any(m => ((MultiWindowCommandData)m.Data).MultiWindowCommand == "OpenFloatingWindow")), "step 6");

                var talkgroupLabel = (Label)gate.Controls.Find("labelTalkgroup", true).Single();
                // A second user, who signs in outside the plug-in, transmits on the talkgroup. His
                // transmission turns the tile's talkgroup label LawnGreen, and it returns to
                // Yellow after he releases.
                IEPSession dan = mStandIn.SignIn("dan", "dan-pw", Role.COMMAND);
                try
                {
                    IIncidentInstance harbor = dan.IncidentManager.getIncidentInstance("tg-harbor-ops", null);
                    harbor.audioTxTransmission(true);
                    Assert.True(WinFormsThread.PumpUntil(() => talkgroupLabel.ForeColor == System.Drawing.Color.LawnGreen), "step 7");
                    harbor.audioTxTransmission(false);
                    Assert.True(WinFormsThread.PumpUntil(() => talkgroupLabel.ForeColor == System.Drawing.Color.Yellow), "step 8");
                }
                finally
                {
                    // Dan is shut down in finally, so his session ends even when a step fails.
                    dan.shutdown();
                }
            });
        }

        [Fact]
        public void SigningInElsewhereSignsThePlugInOff()
        {
            WinFormsThread.Run(() =>
            {
                OpenHostWithShares(("Harbor Gate North", "Gate N", "Harbor Ops"));
                EnterSignIn("bob", "bob-pw");
                Options<Button>("buttonLogin").PerformClick();
                Assert.True(SignedIn());
                Assert.Single(Tiles());

                Func<string> notice = WinFormsThread.CatchMessageBox();
                // Signing in as the same user from another session makes the plug-in report
                // "logged in elsewhere", drop its session, clear its tiles and stop SIP.
                IEPSession elsewhere = mStandIn.SignIn("bob", "bob-pw", Role.COMMAND);
                try
                {
                    Assert.True(WinFormsThread.PumpUntil(() => notice() != null));
                    Assert.Contains("logged in elsewhere", notice());
                    Assert.True(WinFormsThread.PumpUntil(() => ShareSidePanelPlugin.Session == null));
                    Assert.True(WinFormsThread.PumpUntil(() => Tiles().Count == 0));
                    Assert.False(SipControllerState.Current.Running);
                }
                finally
                {
                    elsewhere.shutdown();
                }
            });
        }
    }
}
