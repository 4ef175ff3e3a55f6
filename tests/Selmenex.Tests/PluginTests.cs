/*
 * Drives the Selmenex plug-in inside HostWindow. OpenHost loads the host data once per process,
 * loads the plug-in assembly into a new window and shows it. Each test then works the plug-in's
 * pages through their named controls and the host's buttons, and closes the window at the end.
 * Find and All locate controls anywhere below a parent, by name or by type. Every test body runs
 * inside WinFormsThread.Run, and the Database collection keeps these tests from running in
 * parallel with the other classes in that collection.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Static, so only the first OpenHost in the process reads host-data.xml; later windows
        /// still load a new plug-in instance over the same host data.
        /// </summary>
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
            // Handles the messages queued by Show before the caller reads or changes any control.
            Application.DoEvents();
            return window;
        }

        /// <summary>
        /// Searches every descendant by name: Single throws when none or several match, and the
        /// cast throws when the control found is of another type.
        /// </summary>
        internal static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Lists every descendant depth first, each control before its children; the parent itself
        /// is left out.
        /// </summary>
        private static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        [Fact]
        public void LoadsItsPagesAndClosesThem()
        {
            WinFormsThread.Run(() =>
            {
                HostWindow window = OpenHost();
                PluginDefinition definition = window.Definition;
                Assert.IsType<ShareItemManager>(Assert.Single(definition.ItemNodes).ItemManager);
                Assert.Single(definition.OptionsDialogPlugins);
                Assert.Single(definition.SidePanelPlugins);
                Assert.IsType<HelpPage>(window.HelpPage);

                // Closing the window must empty all three registration lists of the definition
                // that was read before the close.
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
                    // The admin tab in view, used through the host's camera choice and buttons.
                    var tab = (TabPage)window.AdminPage.Parent;
                    ((TabControl)tab.Parent).SelectedTab = tab;
                    // Lets the newly selected tab handle its messages before its controls are
                    // searched.
                    Application.DoEvents();
                    var cameras = All(tab).OfType<ComboBox>().Single();
                    var rows = Find<ListView>(window.AdminPage, "listOrdering");
                    var order = Find<VScrollBar>(window.AdminPage, "vScrollBar");
                    Action<string> click = text => All(tab).OfType<Button>().Single(b => b.Text == text).PerformClick();
                    Action<int, ScrollEventType> scroll = (value, type) =>
                    {
                        order.Value = value;
                        // Setting Value raises only ValueChanged, so the protected OnScroll is
                        // called through reflection to raise Scroll with the given type, as a
                        // user's scroll would.
                        typeof(ScrollBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance)
                            .Invoke(order, new object[] { new ScrollEventArgs(type, value) });
                    };
                    // Reads the stored shares back through the item manager and lists their camera
                    // labels by CellPosition, so it shows the saved order rather than the list
                    // view's.
                    Func<string[]> saved = () => window.ItemManager.GetItems().Select(i => new ShareItem(i)).OrderBy(s => s.CellPosition).Select(s => s.CameraLabel).ToArray();

                    cameras.SelectedIndex = 0;
                    click("New share of camera");
                    bool changed = false;
                    // Subscribed after the new share exists, so only the talkgroup edit below can
                    // set the flag.
                    window.ItemManager.ConfigurationChangedByUser += (s, e) => changed = true;
                    Find<TextBox>(window.AdminPage, "textTalkgroupName").Text = "Harbor Ops";
                    Assert.True(changed);
                    click("Save share");
                    var first = new ShareItem(window.ItemManager.GetItems().Single());
                    Assert.Equal("Harbor Gate ", first.CameraLabel);
                    Assert.Equal("Harbor Gate ", first.Name);
                    Assert.Equal("Harbor Ops", first.Talkgroup);
                    // The share keeps the chosen camera, the configuration's first camera at
                    // SelectedIndex 0, by its object id.
                    Assert.Equal(Configuration.Instance.GetItemsByKind(Kind.Camera)[0].FQID.ObjectId, first.CameraId.ObjectId);
                    Item other = Configuration.Instance.GetItemsByKind(Kind.Camera)[1];
                    Assert.NotEqual(other.Name, first.Camera.Name);
                    // Camera is looked up from CameraId, so assigning another FQID changes the
                    // name it returns.
                    first.CameraId = other.FQID;
                    Assert.Equal(other.Name, first.Camera.Name);

                    cameras.SelectedIndex = 2;
                    click("New share of camera");
                    Assert.Equal(2, rows.Items.Count);
                    Find<TextBox>(window.AdminPage, "textCameraLabel").Text = "Pier";
                    // Scrolling the new share's position to 0 moves it above the first share; once
                    // saved, the CellPosition order is Pier, then Harbor Gate.
                    scroll(0, ScrollEventType.SmallDecrement);
                    click("Save share");
                    Assert.Equal(new[] { "Pier", "Harbor Gate " }, saved());

                    // Scrolling to 1 moves the same share back to the second slot, and after
                    // saving, the stored order and the list view agree.
                    scroll(1, ScrollEventType.SmallIncrement);
                    click("Save share");
                    Assert.Equal(new[] { "Harbor Gate ", "Pier" }, saved());
                    Assert.Equal(new[] { "Harbor Gate ", "Pier" }, rows.Items.Cast<ListViewItem>().Select(r => r.Text));
                    // Deletes every share, so the host data shared across the process holds none
                    // for later tests.
                    foreach (Item share in window.ItemManager.GetItems()) window.ItemManager.DeleteItem(share);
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
                    // Closing the page keeps the settings: a control newly generated from the same
                    // options plug-in and initialized shows them again.
                    window.OptionsPage.Close();

                    var reopened = window.Definition.OptionsDialogPlugins[0].GenerateUserControl();
                    reopened.Init();
                    Assert.Equal("127.0.0.1:1", Find<TextBox>(reopened, "serverUriText").Text);
                    Assert.Equal("bob-pw", Find<TextBox>(reopened, "passwordText").Text);
                    Assert.False(Find<CheckBox>(reopened, "checkStartVpn").Checked);

                    foreach (string bad in new[] { "http://user@127.0.0.1", "http://" })
                    {
                        Find<TextBox>(window.OptionsPage, "serverUriText").Text = bad;
                        // Hooked before the click so that the message box it raises is caught;
                        // shown returns null until one appears.
                        Func<string> shown = WinFormsThread.CatchMessageBox();
                        Find<Button>(window.OptionsPage, "buttonLogin").PerformClick();
                        Assert.True(WinFormsThread.PumpUntil(() => shown() != null));
                        Assert.Equal(Resources.BadServerUri, shown());
                        // The status label keeps its resource text, so no sign-in status is shown
                        // for a refused address.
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
