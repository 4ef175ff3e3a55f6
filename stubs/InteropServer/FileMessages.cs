// Part of the interoperability server stand-in (see Program.cs): what the gateway does with the
// datagrams on the "file" conduit. A share names a file the client has uploaded to its FTP folder;
// the other members hear of it. A download is a copy into the downloader's FTP folder under the
// name the request gives, ready after the server's preparation time unless it is cancelled first.
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Selmenex.Stubs.InteropServer
{
    internal class FileMessages
    {
        private readonly Gateway mGateway;
        private readonly ConcurrentDictionary<string, CancellationTokenSource> mDownloads = new ConcurrentDictionary<string, CancellationTokenSource>();

        internal FileMessages(Gateway gateway)
        {
            mGateway = gateway;
        }

        private ServerData Data => mGateway.Server.Data;

        internal void Handle(GatewaySession from, IncidentData incident, XElement datagram)
        {
            XElement file = datagram.Element("Object")?.Elements().FirstOrDefault();
            string id = (string)file?.Element("Identifier");
            if (id == null) return;
            string sender = from.User.EndpointId;
            FileData shared;
            incident.Files.TryGetValue(id, out shared);
            string download = sender + " " + id;
            CancellationTokenSource preparation;
            switch (file.Name.LocalName)
            {
                case "FileShareRequest":
                    var uploaded = new FileInfo(Path.Combine(mGateway.Server.Ftp.Folder(from.User.Name), Path.GetFileName((string)file.Element("Location") ?? "")));
                    if (!uploaded.Exists)
                    {
                        from.Send(Datagram(incident, sender, "FileShareResponse", id, new XElement("Status", "failed")));
                        return;
                    }
                    shared = incident.Files[id] = new FileData { Path = uploaded.FullName, Owner = sender };
                    from.Send(Datagram(incident, sender, "FileShareResponse", id, new XElement("Status", "completed")));
                    // The size goes in whole kilobytes, rounded up.
                    ToMembers(incident, from, Datagram(incident, sender, "FileAvailableNotification", id,
                        new XElement("Title", uploaded.Name), new XElement("Size", (uploaded.Length + 1023) / 1024)));
                    break;
                case "FileUnshareRequest" when shared != null && shared.Owner == sender:
                    incident.Files.Remove(id);
                    File.Delete(shared.Path);
                    ToMembers(incident, null, Datagram(incident, sender, "FileUnavailableNotification", id));
                    break;
                case "FileDownloadRequest" when shared == null:
                    from.Send(Datagram(incident, sender, "FileDownloadResponse", id, new XElement("Status", "failed")));
                    break;
                case "FileDownloadRequest":
                    string destination = Path.Combine(mGateway.Server.Ftp.Folder(from.User.Name), Path.GetFileName((string)file.Element("Destination") ?? id));
                    from.Send(Datagram(incident, shared.Owner, "FileDownloadResponse", id, new XElement("Status", "preparing")));
                    preparation = mDownloads[download] = new CancellationTokenSource();
                    Task.Delay(Data.FilePreparation, preparation.Token).ContinueWith(delay =>
                    {
                        lock (Data)
                        {
                            if (!mDownloads.TryRemove(download, out preparation) || !incident.Files.ContainsKey(id)) return;
                            File.Copy(shared.Path, destination, true);
                        }
                        from.Send(Datagram(incident, shared.Owner, "FileDownloadResponse", id, new XElement("Status", "completed"),
                            new XElement("Location", Path.GetFileName(destination))));
                    }, TaskContinuationOptions.OnlyOnRanToCompletion);
                    break;
                case "FileCancelDownloadRequest":
                    if (mDownloads.TryRemove(download, out preparation)) preparation.Cancel();
                    from.Send(Datagram(incident, sender, "FileCancelDownloadResponse", id));
                    break;
            }
        }

        private static XElement Datagram(IncidentData incident, string source, string kind, string id, params XElement[] fields)
        {
            return new XElement("ConduitDatagram", new XElement("IncidentNetId", incident.Id), new XElement("SourceEndpointId", source),
                new XElement("Conduit", "file"), new XElement("Object", new XElement(kind, new XElement("Identifier", id), fields)));
        }

        /// <summary>
        /// Sends to the signed-in members of the incident but one.
        /// </summary>
        private void ToMembers(IncidentData incident, GatewaySession except, XElement message)
        {
            foreach (string member in incident.Members.ToArray())
            {
                GatewaySession session = mGateway.SessionOf(member);
                if (session != null && session != except) session.Send(message);
            }
        }
    }
}
