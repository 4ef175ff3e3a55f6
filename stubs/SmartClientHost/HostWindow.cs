// Part of the host stand-in (see Program.cs): its one window, with the plug-in's side panel, a tab
// for each of its other pages and the list of SDK messages the plug-in sent.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using Message = VideoOS.Platform.Messaging.Message;

namespace Selmenex.Stubs.SmartClientHost
{
    /// <summary>
    /// Builds the host window from the plug-in's definition. It registers for three host message
    /// ids and lists each message it receives. It starts the first side panel plug-in and docks
    /// that control on the right. It then adds tabs for the first options dialog plug-in, the first
    /// item node's detail control with the share tools, and the definition's help control. Closing
    /// the window unregisters the receivers and closes the side panel control, its plug-in and the
    /// definition.
    /// </summary>
    public class HostWindow : Form
    {
        private static readonly string[] hostMessages =
        {
            MessageId.SmartClient.MultiWindowCommand,
            MessageId.SmartClient.SetSelectedViewItemCommand,
            MessageId.SmartClient.SmartClientMessageCommand
        };

        private readonly List<object> mRegistrations = new List<object>();
        private readonly ListBox mShares = new ListBox { Dock = DockStyle.Fill };
        private readonly ComboBox mCameras = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };

        public HostWindow(PluginDefinition definition)
        {
            Definition = definition;
            Text = "Smart Client host stand-in: " + definition.Name + " " + definition.VersionString;
            Size = new Size(1000, 650);
            var tabs = new TabControl { Dock = DockStyle.Fill };
            var messages = new ListBox { Dock = DockStyle.Bottom, Height = 90 };
            Controls.Add(tabs);
            Controls.Add(messages);
            foreach (string id in hostMessages)
            {
                // The host commands are only recorded and listed here, on the window's thread. A
                // Smart Client carries them out, for example opening a floating window with the
                // given view for a MultiWindowCommand.
                mRegistrations.Add(EnvironmentManager.Instance.RegisterReceiver((message, destination, sender) =>
                {
                    lock (Messages) Messages.Add(message);
                    BeginInvoke(new Action(() => messages.Items.Add(message.MessageId + " " + Describe(message.Data))));
                    return null;
                }, new MessageIdFilter(id)));
            }

            // As a Smart Client does, the side panel starts with the host, before any page opens.
            SidePanelPlugin side = definition.SidePanelPlugins.First();
            side.Init();
            // The side panel stays in view beside the pages, as in the Live workspace.
            SidePanel = side.GenerateUserControl();
            SidePanel.Dock = DockStyle.Right;
            SidePanel.Width = 260;
            Controls.Add(SidePanel);
            SidePanel.Init();

            OptionsDialogPlugin options = definition.OptionsDialogPlugins.First();
            options.Init();
            OptionsPage = options.GenerateUserControl();
            OptionsPage.Dock = DockStyle.Fill;
            var save = new Button { Text = "Save options", Dock = DockStyle.Bottom };
            save.Click += (s, e) => { OptionsPage.Close(); options.SaveChanges(); };
            AddTab(tabs, options.Name + " options", OptionsPage, save);
            OptionsPage.Init();

            ItemManager = definition.ItemNodes.First().ItemManager;
            AdminPage = ItemManager.GenerateDetailUserControl();
            AdminPage.Dock = DockStyle.Fill;
            AddTab(tabs, definition.ItemNodes.First().NamePlural, AdminPage, AdminTools());

            HelpPage = definition.GenerateUserControl();
            HelpPage.Dock = DockStyle.Fill;
            AddTab(tabs, "Help", HelpPage);

            FormClosed += (s, e) =>
            {
                foreach (object registration in mRegistrations) EnvironmentManager.Instance.UnRegisterReceiver(registration);
                SidePanel.Close();
                side.Close();
                definition.Close();
            };
        }

        public PluginDefinition Definition { get; }
        public OptionsDialogUserControl OptionsPage { get; }
        public SidePanelUserControl SidePanel { get; }
        public ItemManager ItemManager { get; }
        public UserControl AdminPage { get; }
        public UserControl HelpPage { get; }

        /// <summary>
        /// The SDK messages the plug-in sent to the host, in order.
        /// </summary>
        public List<Message> Messages { get; } = new List<Message>();

        private static void AddTab(TabControl tabs, string title, params Control[] controls)
        {
            var page = new TabPage(title);
            foreach (Control control in controls) page.Controls.Add(control);
            tabs.TabPages.Add(page);
        }

        /// <summary>
        /// The host's part of the admin page: the shares, a camera to share, and the buttons.
        /// </summary>
        private Control AdminTools()
        {
            var panel = new Panel { Dock = DockStyle.Left, Width = 220 };
            var create = new Button { Text = "New share of camera", Dock = DockStyle.Top };
            var delete = new Button { Text = "Delete share", Dock = DockStyle.Bottom };
            var save = new Button { Text = "Save share", Dock = DockStyle.Bottom };
            mCameras.Items.AddRange(Configuration.Instance.GetItemsByKind(Kind.Camera).Select(c => new Choice(c)).ToArray());
            if (mCameras.Items.Count > 0) mCameras.SelectedIndex = 0;
            create.Click += (s, e) =>
            {
                Item camera = ((Choice)mCameras.SelectedItem).Item;
                Item share = ItemManager.CreateItem(camera, new FQID(Definition.ItemNodes.First().Kind, Guid.NewGuid()));
                ShowShares(share);
            };
            save.Click += (s, e) => { ItemManager.ValidateAndSaveUserControl(); ShowShares(((Choice)mShares.SelectedItem)?.Item); };
            delete.Click += (s, e) =>
            {
                if (mShares.SelectedItem == null) return;
                ItemManager.DeleteItem(((Choice)mShares.SelectedItem).Item);
                ItemManager.ClearUserControl();
                ShowShares(null);
            };
            // The detail control is cleared before it is filled with the chosen share.
            mShares.SelectedIndexChanged += (s, e) =>
            {
                if (mShares.SelectedItem == null) return;
                ItemManager.ClearUserControl();
                ItemManager.FillUserControl(ItemManager.GetItem(((Choice)mShares.SelectedItem).Item.FQID));
            };
            panel.Controls.Add(mShares);
            panel.Controls.Add(save);
            panel.Controls.Add(delete);
            panel.Controls.Add(create);
            panel.Controls.Add(mCameras);
            ShowShares(null);
            return panel;
        }

        private void ShowShares(Item selected)
        {
            mShares.Items.Clear();
            foreach (Item share in ItemManager.GetItems()) mShares.Items.Add(new Choice(share));
            mShares.SelectedItem = mShares.Items.Cast<Choice>().FirstOrDefault(c => selected != null && c.Item.FQID.EqualGuids(selected.FQID));
        }

        private static string Describe(object data)
        {
            switch (data)
            {
                case MultiWindowCommandData d: return d.MultiWindowCommand + " view " + d.View?.ObjectId;
                case SetSelectedViewItemData d: return d.MoveCommand + " " + d.LayoutIndex;
                case SmartClientMessageData d: return d.MessageType + " " + d.Message;
                default: return data?.ToString();
            }
        }

        private class Choice
        {
            public Choice(Item item) { Item = item; }
            public Item Item { get; }
            public override string ToString() => Item.Name;
        }
    }
}
