using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Selmenex.Milestone.Sharing;
using Selmenex.Milestone.Sharing.Admin;
using Selmenex.Milestone.Sharing.Properties;
using Selmenex.Stubs.SmartClientHost;
using VideoOS.Platform;
using Xunit;

namespace Selmenex.Tests
{
    /// <summary>
    /// The plug-in as the host stand-in (stubs/SmartClientHost) loads and shows it, on the one
    /// Windows Forms thread.
    /// </summary>
    [Collection("Database")]
    public class PluginTests
    {
        private static bool hostDataLoaded;

        internal static HostWindow OpenHost()
        {
            if (!hostDataLoaded)
            {
                Program.LoadHostData("host-data.xml");
                hostDataLoaded = true;
            }
            var window = new HostWindow(Program.LoadPlugin("Selmenex.dll"));
            window.Show();
            Application.DoEvents();
            return window;
        }

        internal static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        [Fact]
        public void LoadsItsPagesAndClosesThem()
        {
            WinFormsThread.Run(() =>
            {
                HostWindow window = OpenHost();
                PluginDefinition definition = window.Definition;
                Assert.Equal("Selmenex", definition.Name);
                Assert.NotNull(definition.Icon);
                Assert.Equal(typeof(ShareDefinition).Assembly.GetName().Version.ToString(), definition.VersionString);
                Assert.IsType<ShareItemManager>(Assert.Single(definition.ItemNodes).ItemManager);
                Assert.Single(definition.OptionsDialogPlugins);
                Assert.Single(definition.SidePanelPlugins);
                Assert.IsType<HelpPage>(window.HelpPage);
                Assert.Contains(window.HelpPage.Controls.Cast<Control>(), c => c.Text == Resources.HelpPageHelpText);

                window.Close();
                Assert.Empty(definition.ItemNodes);
                Assert.Empty(definition.OptionsDialogPlugins);
                Assert.Empty(definition.SidePanelPlugins);
            });
        }

        [Fact]
        public void AdminPageSavesSharesInTheirOrder()
        {
            WinFormsThread.Run(() =>
            {
                HostWindow window = OpenHost();
                try
                {
                    var manager = window.ItemManager;
                    var cameras = Configuration.Instance.GetItemsByKind(Kind.Camera);
                    Item first = manager.CreateItem(cameras[0], new FQID(ShareDefinition.ShareKind, Guid.NewGuid()));
                    manager.FillUserControl(manager.GetItem(first.FQID));
                    Find<TextBox>(window.AdminPage, "textTalkgroupName").Text = "Harbor Ops";
                    manager.ValidateAndSaveUserControl();

                    var saved = new ShareItem(manager.GetItem(first.FQID));
                    Assert.Equal("Harbor Gate ", saved.CameraLabel);
                    Assert.Equal("Harbor Gate ", saved.Name);
                    Assert.Equal("Harbor Ops", saved.Talkgroup);
                    Assert.Equal(cameras[0].FQID.ObjectId, saved.CameraId.ObjectId);

                    Item second = manager.CreateItem(cameras[2], new FQID(ShareDefinition.ShareKind, Guid.NewGuid()));
                    manager.FillUserControl(manager.GetItem(second.FQID));
                    Find<TextBox>(window.AdminPage, "textCameraLabel").Text = "Pier";
                    var order = Find<VScrollBar>(window.AdminPage, "vScrollBar");
                    order.Value = 0;
                    typeof(ScrollBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(order, new object[] { new ScrollEventArgs(ScrollEventType.ThumbPosition, 0) });
                    manager.ValidateAndSaveUserControl();

                    Assert.Equal(new[] { "Pier", "Harbor Gate " },
                        manager.GetItems().Select(i => new ShareItem(i)).OrderBy(s => s.CellPosition).Select(s => s.CameraLabel));
                    manager.DeleteItem(manager.GetItem(first.FQID));
                    manager.DeleteItem(manager.GetItem(second.FQID));
                }
                finally
                {
                    window.Close();
                }
            });
        }

        [Fact]
        public void OptionsPageKeepsSettingsAndRefusesBadServerAddresses()
        {
            WinFormsThread.Run(() =>
            {
                HostWindow window = OpenHost();
                try
                {
                    Find<TextBox>(window.OptionsPage, "serverUriText").Text = "127.0.0.1:1";
                    Find<TextBox>(window.OptionsPage, "userNameText").Text = "bob";
                    Find<TextBox>(window.OptionsPage, "passwordText").Text = "bob-pw";
                    Find<CheckBox>(window.OptionsPage, "checkPassword").Checked = true;
                    Find<CheckBox>(window.OptionsPage, "checkStartVpn").Checked = false;
                    window.OptionsPage.Close();

                    var reopened = window.Definition.OptionsDialogPlugins[0].GenerateUserControl();
                    reopened.Init();
                    Assert.Equal("127.0.0.1:1", Find<TextBox>(reopened, "serverUriText").Text);
                    Assert.Equal("bob-pw", Find<TextBox>(reopened, "passwordText").Text);
                    Assert.False(Find<CheckBox>(reopened, "checkStartVpn").Checked);

                    foreach (string bad in new[] { "http://user@127.0.0.1", "http://" })
                    {
                        Find<TextBox>(window.OptionsPage, "serverUriText").Text = bad;
                        Func<string> shown = WinFormsThread.CatchMessageBox();
                        Find<Button>(window.OptionsPage, "buttonLogin").PerformClick();
                        Assert.True(WinFormsThread.PumpUntil(() => shown() != null));
                        Assert.Equal(Resources.BadServerUri, shown());
                        Assert.Equal(Resources.labelStatus, Find<Label>(window.OptionsPage, "labelStatus").Text);
                    }
                }
                finally
                {
                    window.Close();
                }
            });
        }
    }
}
