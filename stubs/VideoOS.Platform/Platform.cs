// Stand-in for the plug-in SDK of the video management client that hosts the Selmenex plug-in
// (namespace VideoOS.Platform). It holds only the types and members the plug-in and its host
// stand-in (stubs/SmartClientHost) call, doing their plain work in this process: the plug-in
// definition, the host's item tree and configuration store, and its environment (log, messages).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using VideoOS.Platform.Admin;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using Message = VideoOS.Platform.Messaging.Message;

namespace VideoOS.Platform
{
    /// <summary>
    /// What a plug-in offers the host; the host creates it, calls Init, reads the lists and calls
    /// Close when it unloads the plug-in.
    /// </summary>
    public abstract class PluginDefinition
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual string Manufacturer => string.Empty;
        public virtual string VersionString => "1.0";
        public abstract Image Icon { get; }
        public virtual Guid SharedNodeId => Guid.Empty;
        public virtual bool UserControlFillEntirePanel => true;
        public virtual List<string> PluginDefinedMessageIds => null;
        public virtual List<SecurityAction> SecurityActions { get => null; set { } }
        public virtual List<ViewItemPlugin> ViewItemPlugins => null;
        public virtual List<OptionsDialogPlugin> OptionsDialogPlugins => null;
        public virtual List<SidePanelPlugin> SidePanelPlugins => null;
        public virtual List<WorkSpacePlugin> WorkSpacePlugins => null;
        public virtual List<Background.BackgroundPlugin> BackgroundPlugins => null;
        public virtual List<ItemNode> ItemNodes => null;

        public abstract void Init();
        public abstract void Close();

        /// <summary>
        /// The page the host shows when the plug-in's node is selected.
        /// </summary>
        public virtual UserControl GenerateUserControl() => null;
    }

    public class SecurityAction
    {
    }

    public enum Category { SystemDefinedHidden }

    public enum ItemsAllowed { Many }

    public enum HasChildren { No, Yes }

    public enum FolderType { No, UserDefined }

    public enum EnvironmentType { SmartClient }

    /// <summary>
    /// A kind of item the plug-in defines, with the manager that edits its items.
    /// </summary>
    public class ItemNode
    {
        public ItemNode(Guid kind, Guid parentKind, string name, Image image, string namePlural, Image imagePlural,
            Category category, bool includeInExport, ItemsAllowed itemsAllowed, ItemManager itemManager, List<ItemNode> children)
        {
            Kind = kind;
            NamePlural = namePlural;
            ItemManager = itemManager;
        }

        public Guid Kind { get; }
        public string NamePlural { get; }
        public ItemManager ItemManager { get; }
    }

    /// <summary>
    /// The kinds of the host's own items.
    /// </summary>
    public static class Kind
    {
        public static readonly Guid Camera = new Guid("6a59ab10-0000-4000-8000-000000000001");
        public static readonly Guid View = new Guid("6a59ab10-0000-4000-8000-000000000002");
        public static readonly Guid Window = new Guid("6a59ab10-0000-4000-8000-000000000003");
        public static readonly Guid Screen = new Guid("6a59ab10-0000-4000-8000-000000000004");
        public static readonly Guid Folder = new Guid("6a59ab10-0000-4000-8000-000000000005");
    }

    /// <summary>
    /// Message ids the host understands.
    /// </summary>
    public static class MessageId
    {
        public static class SmartClient
        {
            public const string MultiWindowCommand = "SmartClient.MultiWindowCommand";
            public const string SetSelectedViewItemCommand = "SmartClient.SetSelectedViewItemCommand";
            public const string SmartClientMessageCommand = "SmartClient.SmartClientMessageCommand";
        }
    }

    /// <summary>
    /// Identifies an item; its XML form gives it back.
    /// </summary>
    public class FQID
    {
        public FQID(Guid kind, Guid objectId, Guid parentId = default(Guid), FolderType folderType = FolderType.No, string serverId = "localhost")
        {
            Kind = kind;
            ObjectId = objectId;
            ParentId = parentId;
            FolderType = folderType;
            ServerId = serverId;
        }

        public FQID(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement e = doc.DocumentElement;
            ServerId = e["ServerId"]?.InnerText;
            ParentId = Guid.Parse(e["ParentId"].InnerText);
            ObjectId = Guid.Parse(e["ObjectId"].InnerText);
            Kind = Guid.Parse(e["Kind"].InnerText);
            FolderType = (FolderType)Enum.Parse(typeof(FolderType), e["FolderType"].InnerText);
        }

        public string ServerId { get; set; }
        public Guid ParentId { get; set; }
        public Guid ObjectId { get; set; }
        public Guid Kind { get; set; }
        public FolderType FolderType { get; set; }

        public XmlNode ToXmlNode()
        {
            var doc = new XmlDocument();
            XmlElement e = doc.CreateElement("FQID");
            doc.AppendChild(e);
            foreach (var part in new[] { ("ServerId", ServerId), ("ParentId", ParentId.ToString()), ("ObjectId", ObjectId.ToString()),
                ("Kind", Kind.ToString()), ("FolderType", FolderType.ToString()) })
            {
                e.AppendChild(doc.CreateElement(part.Item1)).InnerText = part.Item2 ?? "";
            }
            return e;
        }

        /// <summary>
        /// True when both name the same object of the same kind.
        /// </summary>
        public bool EqualGuids(FQID other)
        {
            return other != null && ObjectId == other.ObjectId && Kind == other.Kind;
        }

        public override string ToString()
        {
            return Kind + "/" + ObjectId;
        }
    }

    /// <summary>
    /// An item of the host or of a plug-in, with its properties and children.
    /// </summary>
    public class Item
    {
        private readonly List<Item> mChildren = new List<Item>();

        public Item(FQID fqid, string name)
        {
            FQID = fqid;
            Name = name;
        }

        public FQID FQID { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
        public virtual HasChildren HasChildren => mChildren.Count > 0 ? HasChildren.Yes : HasChildren.No;
        public virtual List<Item> GetChildren() => mChildren.ToList();

        public Item AddChild(Item child)
        {
            mChildren.Add(child);
            return child;
        }
    }

    /// <summary>
    /// The log, the messages between plug-in and host, and what the host is.
    /// </summary>
    public class EnvironmentManager
    {
        private readonly List<(MessageReceiver receiver, MessageIdFilter filter)> mReceivers = new List<(MessageReceiver, MessageIdFilter)>();

        public static EnvironmentManager Instance { get; } = new EnvironmentManager();

        public EnvironmentType EnvironmentType { get; set; } = EnvironmentType.SmartClient;

        /// <summary>
        /// Asks the host to report configuration changes as they happen.
        /// </summary>
        public bool EnableConfigurationChangedService { get; set; }

        public void Log(bool error, string source, string message)
        {
            Console.WriteLine("{0} {1}: {2}", error ? "ERROR" : "INFO", source, message);
        }

        public void Log(string module, bool error, string source, string message)
        {
            Log(error, module + "." + source, message);
        }

        /// <summary>
        /// The host would show the exception; the stand-in logs it.
        /// </summary>
        public void ExceptionDialog(string source, string title, Exception exception)
        {
            Log(true, source, title + ": " + exception);
        }

        public object RegisterReceiver(MessageReceiver receiver, MessageIdFilter filter)
        {
            var registration = (receiver, filter);
            lock (mReceivers) mReceivers.Add(registration);
            return registration;
        }

        public void UnRegisterReceiver(object registration)
        {
            lock (mReceivers) mReceivers.Remove(((MessageReceiver, MessageIdFilter))registration);
        }

        /// <summary>
        /// Hands the message to every receiver registered for its id, in order of registration.
        /// </summary>
        public void SendMessage(Message message)
        {
            MessageReceiver[] receivers;
            lock (mReceivers) receivers = mReceivers.Where(r => r.filter.MessageId == message.MessageId).Select(r => r.receiver).ToArray();
            foreach (MessageReceiver receiver in receivers) receiver(message, null, null);
        }
    }

    /// <summary>
    /// The host's items and the configuration its plug-ins store: plug-in items and option
    /// documents. With a StoreFile, what plug-ins store is kept there between runs.
    /// </summary>
    public class Configuration
    {
        private readonly List<Item> mItems = new List<Item>();
        private readonly List<(Guid pluginId, Item item)> mPluginItems = new List<(Guid, Item)>();
        private readonly Dictionary<string, XmlNode> mOptions = new Dictionary<string, XmlNode>();
        private string mStoreFile;

        public static Configuration Instance { get; } = new Configuration();

        /// <summary>
        /// Adds one of the host's own items at the top of its tree.
        /// </summary>
        public void AddItem(Item item)
        {
            lock (mItems) mItems.Add(item);
        }

        public List<Item> GetItems()
        {
            lock (mItems) return mItems.ToList();
        }

        public List<Item> GetItemsByKind(Guid kind)
        {
            return AllItems().Where(i => i.FQID.Kind == kind).ToList();
        }

        public Item GetItem(FQID fqid)
        {
            return AllItems().FirstOrDefault(i => i.FQID.EqualGuids(fqid));
        }

        private IEnumerable<Item> AllItems()
        {
            return GetItems().SelectMany(Tree);
        }

        private static IEnumerable<Item> Tree(Item item)
        {
            return new[] { item }.Concat(item.GetChildren().SelectMany(Tree));
        }

        /// <summary>
        /// Copies of the plug-in's stored items of one kind; changes count once saved.
        /// </summary>
        public List<Item> GetItemConfigurations(Guid pluginId, Item parent, Guid kind)
        {
            lock (mPluginItems) return mPluginItems.Where(p => p.pluginId == pluginId && p.item.FQID.Kind == kind).Select(p => Copy(p.item)).ToList();
        }

        public Item GetItemConfiguration(Guid pluginId, Guid kind, Guid id)
        {
            return GetItemConfigurations(pluginId, null, kind).FirstOrDefault(i => i.FQID.ObjectId == id);
        }

        public void SaveItemConfiguration(Guid pluginId, Item item)
        {
            lock (mPluginItems)
            {
                mPluginItems.RemoveAll(p => p.pluginId == pluginId && p.item.FQID.EqualGuids(item.FQID));
                mPluginItems.Add((pluginId, Copy(item)));
            }
            Store();
        }

        public void DeleteItemConfiguration(Guid pluginId, Item item)
        {
            lock (mPluginItems) mPluginItems.RemoveAll(p => p.pluginId == pluginId && p.item.FQID.EqualGuids(item.FQID));
            Store();
        }

        /// <summary>
        /// The options document a plug-in saved under this id, or null.
        /// </summary>
        public XmlNode GetOptionsConfiguration(Guid id, bool userPrivate)
        {
            lock (mOptions) return mOptions.TryGetValue(id + "/" + userPrivate, out XmlNode node) ? node.CloneNode(true) : null;
        }

        public void SaveOptionsConfiguration(Guid id, bool userPrivate, XmlNode document)
        {
            XmlNode root = document is XmlDocument doc ? doc.DocumentElement : document;
            lock (mOptions) mOptions[id + "/" + userPrivate] = root.CloneNode(true);
            Store();
        }

        private static Item Copy(Item item)
        {
            return new Item(new FQID(item.FQID.ToXmlNode().OuterXml), item.Name) { Properties = new Dictionary<string, string>(item.Properties) };
        }

        /// <summary>
        /// Reads what plug-ins stored in the file, if it exists, and keeps storing there.
        /// </summary>
        public void UseStoreFile(string path)
        {
            mStoreFile = path;
            if (!File.Exists(path)) return;
            var doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("item"))
            {
                var item = new Item(new FQID(e["FQID"].OuterXml), e.GetAttribute("name"));
                foreach (XmlElement p in e.SelectNodes("property")) item.Properties[p.GetAttribute("key")] = p.InnerText;
                mPluginItems.Add((Guid.Parse(e.GetAttribute("plugin")), item));
            }
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("options"))
            {
                mOptions[e.GetAttribute("key")] = e.FirstChild;
            }
        }

        private void Store()
        {
            if (mStoreFile == null) return;
            var doc = new XmlDocument();
            XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("configuration"));
            lock (mPluginItems)
            {
                foreach (var (pluginId, item) in mPluginItems)
                {
                    XmlElement e = (XmlElement)root.AppendChild(doc.CreateElement("item"));
                    e.SetAttribute("plugin", pluginId.ToString());
                    e.SetAttribute("name", item.Name ?? "");
                    e.AppendChild(doc.ImportNode(item.FQID.ToXmlNode(), true));
                    foreach (var property in item.Properties)
                    {
                        XmlElement p = (XmlElement)e.AppendChild(doc.CreateElement("property"));
                        p.SetAttribute("key", property.Key);
                        p.InnerText = property.Value ?? "";
                    }
                }
            }
            lock (mOptions)
            {
                foreach (var option in mOptions)
                {
                    XmlElement e = (XmlElement)root.AppendChild(doc.CreateElement("options"));
                    e.SetAttribute("key", option.Key);
                    e.AppendChild(doc.ImportNode(option.Value, true));
                }
            }
            doc.Save(mStoreFile);
        }
    }
}
