#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Selmenex.Milestone.Sharing.Admin;
using Selmenex.Milestone.Sharing.Client;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Client;
using Background = VideoOS.Platform.Background;

using Selmenex.Milestone.Sharing.Properties;

namespace Selmenex.Milestone.Sharing
{
    /// <summary>
    /// Share plugin to share cameras via Milestone
    /// </summary>
    public class ShareDefinition : PluginDefinition, IDisposable
    {
        /// <summary>
        /// Created once per instance and returned by reference, so the host sees what Init adds and
        /// what Close clears.
        /// </summary>
        private List<Background.BackgroundPlugin> backgroundPlugins = new List<Background.BackgroundPlugin>();
        private List<OptionsDialogPlugin> optionsDialogPlugins = new List<OptionsDialogPlugin>();
        private List<ViewItemPlugin> viewItemPlugin = new List<ViewItemPlugin>();
        private List<ItemNode> itemNodes = new List<ItemNode>();
        private List<SidePanelPlugin> sidePanelPlugins = new List<SidePanelPlugin>();
        private List<string> messageIdStrings = new List<string>();
        private List<SecurityAction> securityActions = new List<SecurityAction>();
        private List<WorkSpacePlugin> workSpacePlugins = new List<WorkSpacePlugin>();

        private static Image treeNodeImage;
        private static Image topTreeNodeImage;

        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "Gotta do it this way.")]
        static ShareDefinition()
        {
                // These GUIDs identify the plugin, the item kind, the side panel and the options
                // dialog to the host. They must stay fixed across releases, or existing
                // configuration will no longer match.
                SharePluginId = new Guid("{4DC77AD3-C5E8-42E3-B24B-689B6DC9764B}");
                ShareKind = new Guid("{F03D3AA0-DD5A-4E5F-B96D-C6761EA70B51}");
                ShareSidePanel = new Guid("{E11840BC-3EF2-4CC2-B446-DA6FA0134E82}");
                ShareOptionsDialog = new Guid("{09761E9C-D190-4107-A0F5-C9C9BC096080}");

                Assembly commonAssembly = Assembly.GetExecutingAssembly();
                string commonName = commonAssembly.GetName().Name;
                Stream streamImage = commonAssembly.GetManifestResourceStream(commonName + ".Resources.Share.bmp");

                if (streamImage != null)
                {
                    // The stream is left open on purpose, because Image.FromStream needs its
                    // stream open for as long as the image is used.
                    treeNodeImage = Image.FromStream(streamImage);
                }
                Stream topStreamImage = commonAssembly.GetManifestResourceStream(commonName + ".Resources.Server.png");
                if (topStreamImage != null)
                {
                    topTreeNodeImage = Image.FromStream(topStreamImage);
                }

        }

        /// <summary>
        /// Returns list of messages IDs.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Overrides' signatures can't be changed.")]
        public override List<string> PluginDefinedMessageIds => messageIdStrings;

        /// <summary>
        /// Returns list of security actions.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Overrides' signatures can't be changed.")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Overrides' signatures can't be changed.")]
        public override List<SecurityAction> SecurityActions {
            get
            {
                return securityActions;
            }

            // Assignments are ignored, so this property always returns the same list created with
            // the object.
            set
            {
            }
        }

        /// <summary>
        /// Returns the plugin id
        /// </summary>
        public override Guid Id => SharePluginId;

        /// <summary>
        /// Returns the Guid of the shared node; none is used.
        /// </summary>
        public override Guid SharedNodeId => Guid.Empty;

        /// <summary>
        /// Returns the name of the plugin.
        /// </summary>
        public override string Name => Properties.Resources.PluginName;

        /// <summary>
        /// Returns the name of the manufacturer.
        /// </summary>
        public override string Manufacturer => "Selmenex, Inc.";   

        /// <summary>
        /// Returns the version of this plugin.
        /// </summary>
        public override string VersionString {
            get
            {
                Version v = Assembly.GetExecutingAssembly().GetName().Version;
                return v.ToString();
            }
        }

        /// <summary>
        /// Returns the icon of the plugin.
        /// </summary>
        /// <returns>An Image with the icon or null if no icon should be used.</returns>
        public override Image Icon {
            get {
                return topTreeNodeImage;
            }
        }

        /// <summary>
        /// If not null it list of client ViewItemPlugin to install
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Overrides' signatures can't be changed.")]
        public override List<ViewItemPlugin> ViewItemPlugins => viewItemPlugin;

        /// <summary>
        /// List of client OptionsDialogPlugin to install
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Overrides' signatures can't be changed.")]
        public override List<OptionsDialogPlugin> OptionsDialogPlugins => optionsDialogPlugins;

        /// <summary>
        /// List of client SidePanelPlugin to install
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Overrides' signatures can't be changed.")]
        public override List<SidePanelPlugin> SidePanelPlugins => sidePanelPlugins;

        /// <summary>
        /// Returns List of client WorkSpacePlugin to install
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Overrides' signatures can't be changed.")]
        public override List<WorkSpacePlugin> WorkSpacePlugins => workSpacePlugins;

        /// <summary>
        /// List of server BackgroundPlugin's to install
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Overrides' signatures can't be changed.")]
        public override List<Background.BackgroundPlugin> BackgroundPlugins => backgroundPlugins;

        /// <summary>
        /// Returns the item nodes defined by this plugin.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "Overrides' signatures can't be changed.")]
        public override List<ItemNode> ItemNodes => itemNodes;

        /// <summary>
        /// The user control does not fill the entire panel.
        /// </summary>
        public override bool UserControlFillEntirePanel => false;

        /// <summary>
        /// Tree node image.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811", Justification = "Used externally.")]
        internal static Image TreeNodeImage
        {
            get
            {
                return treeNodeImage;
            }
        }

        /// <summary>
        /// Share plugin id
        /// </summary>
        internal static Guid SharePluginId { get; }

        /// <summary>
        /// Share kind
        /// </summary>
        internal static Guid ShareKind { get; }

        /// <summary>
        /// Share side panel id
        /// </summary>
        internal static Guid ShareSidePanel { get; }

        /// <summary>
        /// Options dialog id
        /// </summary>
        internal static Guid ShareOptionsDialog { get; }

        /// <summary>
        /// Initializes the PluginDefinition.
        /// </summary>
        /// <remarks>
        /// Called once when the MIP plugin is loaded.
        /// </remarks>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "object is disposed in Close()")]
        public override void Init()
        {       
            // One hidden node kind that allows many items. Both the singular and plural nodes use
            // treeNodeImage, which may be null. The ShareItemManager created here is disposed in
            // Close.
            itemNodes.Add(
                new ItemNode(
                    ShareKind,
                    Guid.Empty,
                    Resources.Association,
                    treeNodeImage,
                    Resources.Associations,
                    treeNodeImage,
                    Category.SystemDefinedHidden,
                    true,
                    ItemsAllowed.Many,
                    new ShareItemManager(ShareKind),
                    null));

            // The side panel and the configuration-changed service exist only in the Smart Client.
            // The options dialog below is added in every environment.
            if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.SmartClient)
            {
                // Create instance of the SidePanelPlugin that must be handling the SidePanel plugin concept.
                sidePanelPlugins.Add(new ShareSidePanelPlugin());

                // Ask the client to enable the timer that will emit the items that have been changed based on configuration change.
                // Do not set this before the client is actually initialized.
                EnvironmentManager.Instance.EnableConfigurationChangedService = true;
            }

            // Create instance of the OptionsDialog
            optionsDialogPlugins.Add(new ShareOptionsDialogPlugin());
        }

        /// <summary>
        /// Closes the ShareDefinition object when the MIP plugin is unloaded. Used to clean up before the plugin unload.
        /// </summary>
        public override void Close()
        {
            // Dispose all item managers.
            foreach (ItemNode node in itemNodes)
            {
                // Only ShareItemManager instances are disposed. This must happen before itemNodes
                // is cleared, or the managers can no longer be reached.
                if (node.ItemManager is ShareItemManager)
                {
                    ((ShareItemManager)node.ItemManager).Dispose();
                }
            }

            // Clear all loaded plugins.
            itemNodes.Clear();
            // The lists are cleared rather than replaced, so the host's references to them see
            // them empty.
            sidePanelPlugins.Clear();
            viewItemPlugin.Clear();
            optionsDialogPlugins.Clear();
            backgroundPlugins.Clear();
            workSpacePlugins.Clear();
        }

        /// <summary>
        /// Holds the last HelpPage handed out so it can be disposed on the next call or in Dispose.
        /// </summary>
        private UserControl treeNodeInfoUserControl;

        /// <summary>
        /// Returns a UserControl to be presented in the top part of the tab, when a node is selected.
        /// </summary>
        public override UserControl GenerateUserControl()
        {
            try
            {
                // Each call disposes the previous HelpPage, so only one is alive at a time, and
                // callers must not keep an earlier one. The exception is ignored in case the host
                // has already disposed it.
                treeNodeInfoUserControl?.Dispose();
            }
            catch (ObjectDisposedException)
            {
            }
            treeNodeInfoUserControl = new HelpPage();
            return treeNodeInfoUserControl;
        }

        /// <summary>
        /// Implement dispose pattern
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Implement dispose pattern
        /// </summary>
        /// <param name="disposing">True if disposing the object</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    //Dispose objects here if disposing managed resources
                    treeNodeInfoUserControl?.Dispose();
                    // Close can run twice, once from the host and once from here. The second run
                    // finds empty lists and does nothing.
                    Close();
                }
                catch (ObjectDisposedException)
                {
                }
                // Set to null even when disposal threw ObjectDisposedException, so a later call
                // never touches the old control.
                treeNodeInfoUserControl = null;
            }
        }
    }
}
