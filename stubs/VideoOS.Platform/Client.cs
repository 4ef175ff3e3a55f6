// Stand-in for the client side of the video management client's plug-in SDK
// (VideoOS.Platform.Client): the plug-in kinds the host shows (side panel, options page), the
// host's theme and its temporary views. See Platform.cs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace VideoOS.Platform.Client
{
    public enum WorkSpaceState { Normal }

    public class SidePanelPlaceDefinition
    {
        public Guid WorkSpaceId { get; set; }
        public List<WorkSpaceState> WorkSpaceStates { get; set; }
    }

    public abstract class SidePanelPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual List<SidePanelPlaceDefinition> SidePanelPlaceDefinitions => new List<SidePanelPlaceDefinition>();
        public abstract void Init();
        public abstract void Close();
        public abstract SidePanelUserControl GenerateUserControl();
    }

    public class SidePanelUserControl : UserControl
    {
        public virtual void Init() { }
        public virtual void Close() { }
    }

    /// <summary>
    /// A page of the host's options dialog.
    /// </summary>
    public abstract class OptionsDialogPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract void Init();
        public abstract void Close();
        public abstract OptionsDialogUserControl GenerateUserControl();
        public abstract bool SaveChanges();
        public virtual string GetLastSaveError() => string.Empty;

        /// <summary>
        /// The host's property bag for the page: nothing reads it, so these keep nothing.
        /// </summary>
        protected void LoadProperties(bool userPrivate) { }

        protected void SaveProperties(bool userPrivate) { }
    }

    public class OptionsDialogUserControl : UserControl
    {
        public virtual void Init() { }
        public virtual void Close() { }
    }

    public abstract class ViewItemPlugin
    {
    }

    public abstract class WorkSpacePlugin
    {
    }

    public class Theme
    {
        public Color TextColor { get; set; } = Color.Black;
        public Color BackgroundColor { get; set; } = Color.White;
    }

    /// <summary>
    /// The host's client: its theme and the temporary views plug-ins may create.
    /// </summary>
    public class ClientControl
    {
        /// <summary>
        /// The Live workspace, where side panels show.
        /// </summary>
        public static readonly Guid LiveBuildInWorkSpaceId = new Guid("6a59ab10-0000-4000-8000-000000000010");

        public static ClientControl Instance { get; } = new ClientControl();

        public Theme Theme { get; set; } = new Theme();

        /// <summary>
        /// A folder for views that live only as long as the host runs.
        /// </summary>
        public Item CreateTemporaryGroupItem(string name)
        {
            var group = new ConfigItem(new FQID(Kind.Folder, Guid.NewGuid(), folderType: FolderType.UserDefined), name);
            Configuration.Instance.AddItem(group);
            return group;
        }
    }

    /// <summary>
    /// An item of the host's view tree that may hold folders and views.
    /// </summary>
    public class ConfigItem : Item
    {
        public ConfigItem(FQID fqid, string name) : base(fqid, name) { }

        /// <summary>
        /// A view when the kind is View and it is no folder, otherwise a folder.
        /// </summary>
        public ConfigItem AddChild(string name, Guid kind, FolderType folderType)
        {
            var fqid = new FQID(kind, Guid.NewGuid(), FQID.ObjectId, folderType);
            ConfigItem child = kind == Kind.View && folderType == FolderType.No ? new ViewAndLayoutItem(fqid, name) : new ConfigItem(fqid, name);
            AddChild(child);
            return child;
        }

        /// <summary>
        /// The host reads its tree as it is, so there is nothing more to tell it.
        /// </summary>
        public void PropertiesModified() { }
    }

    /// <summary>
    /// A view: its layout and the view items in its cells.
    /// </summary>
    public class ViewAndLayoutItem : ConfigItem
    {
        /// <summary>
        /// The built-in view item that shows a camera, named by its "CameraId" property.
        /// </summary>
        public static readonly Guid CameraBuiltinId = new Guid("6a59ab10-0000-4000-8000-000000000020");

        public ViewAndLayoutItem(FQID fqid, string name) : base(fqid, name) { }

        public Rectangle[] Layout { get; set; }

        public void InsertBuiltinViewItem(int index, Guid builtinId, Dictionary<string, string> properties)
        {
            var item = new Item(new FQID(builtinId, Guid.NewGuid(), FQID.ObjectId), "ViewItem" + index) { Properties = new Dictionary<string, string>(properties) };
            AddChild(item);
        }

        /// <summary>
        /// Views are kept in the host's tree as they are built.
        /// </summary>
        public void Save() { }
    }
}
