// Stand-in for the video management client that hosts the Selmenex plug-in. It does the
// host's part and no more: it seeds its own cameras and views from host-data.xml, loads the plug-in
// assembly named in its configuration, creates its PluginDefinition, calls Init as a Smart Client,
// and shows in one window the plug-in's options page, side panel, admin page and help page, with
// the SDK messages the plug-in sends it. On exit it closes the plug-in. What the plug-in stores is
// kept in host-store.xml beside it. See the SDK stand-in in stubs/VideoOS.Platform.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace Selmenex.Stubs.SmartClientHost
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Configuration.Instance.UseStoreFile(Path.Combine(folder, "host-store.xml"));
            LoadHostData(Path.Combine(folder, "host-data.xml"));
            Application.EnableVisualStyles();
            using (var window = new HostWindow(LoadPlugin(Path.Combine(folder, System.Configuration.ConfigurationManager.AppSettings["Plugin"]))))
            {
                Application.Run(window);
            }
        }

        /// <summary>
        /// Creates the plug-in's definition and initializes it as a Smart Client would.
        /// </summary>
        public static PluginDefinition LoadPlugin(string path)
        {
            Type type = Assembly.LoadFrom(path).GetTypes().First(t => typeof(PluginDefinition).IsAssignableFrom(t) && !t.IsAbstract);
            var definition = (PluginDefinition)Activator.CreateInstance(type);
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.SmartClient;
            definition.Init();
            return definition;
        }

        /// <summary>
        /// The host's cameras, screens and windows with their views.
        /// </summary>
        public static void LoadHostData(string path)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlElement e in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                switch (e.Name)
                {
                    case "camera":
                        Configuration.Instance.AddItem(new Item(new FQID(Kind.Camera, Guid.Parse(e.GetAttribute("id"))), e.GetAttribute("name")));
                        break;
                    case "screen":
                        Configuration.Instance.AddItem(new Item(new FQID(Kind.Screen, Guid.NewGuid()), e.GetAttribute("name")));
                        break;
                    case "window":
                        var window = new ConfigItem(new FQID(Kind.Window, Guid.NewGuid()), e.GetAttribute("name"));
                        foreach (XmlElement v in e.SelectNodes("view"))
                        {
                            var view = (ViewAndLayoutItem)window.AddChild(v.GetAttribute("name"), Kind.View, FolderType.No);
                            int index = 0;
                            foreach (XmlElement cell in v.SelectNodes("cell"))
                            {
                                view.InsertBuiltinViewItem(index++, ViewAndLayoutItem.CameraBuiltinId,
                                    new System.Collections.Generic.Dictionary<string, string> { { "CameraId", cell.GetAttribute("camera") } });
                            }
                        }
                        Configuration.Instance.AddItem(window);
                        break;
                }
            }
        }
    }
}
