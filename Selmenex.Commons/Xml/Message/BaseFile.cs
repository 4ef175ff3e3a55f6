/*
 * Abstract base for file-describing messages: string metadata, a Timestamp and a DownloadState
 * shared by the subclasses. XmlInclude registers the eleven subclasses so XmlSerializer can read
 * and write a BaseFile-typed member polymorphically. Serialization is hand-written through
 * IXmlSerializable: WriteXml emits only the fields that are set, inside an element named after the
 * message type, and ReadXml picks them back out by name. SetDownloadState and SetTimestamp turn
 * loose strings into the typed fields. Equals and GetHashCode cover all twelve properties.
 */
using Selmenex.Commons.Xml.Marshall;
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message
{

    [XmlInclude(typeof(Data.IncidentFile))]
    [XmlInclude(typeof(Client.FileAvailableNotification))]
    [XmlInclude(typeof(Client.FileCancelDownloadRequest))]
    [XmlInclude(typeof(Client.FileCancelDownloadResponse))]
    [XmlInclude(typeof(Client.FileDownloadRequest))]
    [XmlInclude(typeof(Client.FileDownloadResponse))]
    [XmlInclude(typeof(Client.FileShareRequest))]
    [XmlInclude(typeof(Client.FileShareResponse))]
    [XmlInclude(typeof(Client.FileUnavailableNotification))]
    [XmlInclude(typeof(Client.FileUnshareRequest))]
    [XmlInclude(typeof(Client.FileUnshareResponse))]
    public abstract class BaseFile : IMessage, IXmlSerializable
    {
        /// <summary>
        /// UNKNOWN comes first, so it is the default value; WriteXml treats it as unset and leaves
        /// it out.
        /// </summary>
        public enum EDownloadState
        {
            UNKNOWN,
            NOT_STARTED,
            STARTED,
            READY,
            FAILED
        }

        public abstract MessageType getMessageType();

        public String Identifier { get; set; }

        public String Location { get; set; }

        public DateTime Timestamp { get; set; }

        public String SourceEndpointId { get; set; }

        public String Destination { get; set; }

        public String Title { get; set; }

        public String Size { get; set; }

        public String Status { get; set; }

        public String Progress { get; set; }

        public String Description { get; set; }

        public String IncidentId { get; set; }

        public EDownloadState DownloadState { get; set; }

        /// <summary>
        /// Matches the enum names after upper-casing, so "started" gives STARTED. "NotStarted" in
        /// any case is also accepted as NOT_STARTED. Any other text that fails to parse leaves the
        /// out value at its default, UNKNOWN. A null argument throws at ToUpper.
        /// </summary>
        public void SetDownloadState(String downloadState)
        {
            if (!Enum.TryParse(downloadState.ToUpper(), out EDownloadState eDownloadState) && "NotStarted".Equals(downloadState, StringComparison.OrdinalIgnoreCase))
                eDownloadState = EDownloadState.NOT_STARTED;

            DownloadState = eDownloadState;
        }

        /// <summary>
        /// Uses DateTime.TryParse with the current culture's rules. Text that does not parse, null
        /// included, sets the current UTC time instead of failing.
        /// </summary>
        public void SetTimestamp(String ts)
        {
            if (DateTime.TryParse(ts, out var dtTimestamp))
                Timestamp = dtTimestamp;
            else
                Timestamp = DateTime.UtcNow;

        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads this element through its end tag, matching child elements by name at any depth.
        /// Empty elements are skipped, so their properties keep their current values.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            XmlReader outer = reader;
            // Working on a subtree confines the loop to this element, so reading cannot run into
            // the following siblings.
            reader = outer.ReadSubtree();
            bool more = reader.Read();
            while (more)
            {
                // Each round handles one non-empty start element, this element's own tag included.
                // Its name is used only if the next node is text rather than a child element.
                if (reader.IsStartElement() && !reader.IsEmptyElement)
                {
                    string name = reader.Name;
                    // Onto the element's content: the text that the cases below read, or a child
                    // element, which the next round reads.
                    more = reader.Read();
                    // A child element here means the current element is a container, such as the
                    // serializer's wrapper or the type-named element WriteXml adds. The loop goes
                    // straight on to that child and skips the Read at the bottom, which would
                    // otherwise step over it.
                    if (reader.NodeType == XmlNodeType.Element) continue;
                    // Names not listed, container names included, fall through. The ReadContentAs
                    // calls stop at the element's end tag, which the Read below steps past.
                    switch (name)
                    {
                        case "Identifier":
                            Identifier = reader.ReadContentAsString();
                            break;

                        case "Description":
                            Description = reader.ReadContentAsString();
                            break;

                        case "Location":
                            Location = reader.ReadContentAsString();
                            break;

                        case "Timestamp":
                            // Expects xsd:dateTime text, which WriteXml's "o" format produces;
                            // other text throws.
                            Timestamp = reader.ReadContentAsDateTime();
                            break;

                        case "SourceEndpointId":
                            SourceEndpointId = reader.ReadContentAsString();
                            break;

                        case "Destination":
                            Destination = reader.ReadContentAsString();
                            break;

                        case "Title":
                            Title = reader.ReadContentAsString();
                            break;

                        case "Size":
                            Size = reader.ReadContentAsString();
                            break;

                        case "DownloadState":
                            // Unlike SetDownloadState, Enum.Parse here is case-sensitive and
                            // throws on an unknown name. WriteXml writes the exact names, such as
                            // NOT_STARTED, so its own output reads back.
                            DownloadState = (EDownloadState) Enum.Parse(typeof(EDownloadState), reader.ReadContentAsString());
                            break;

                        case "Status":
                            Status = reader.ReadContentAsString();
                            break;

                        case "Progress":
                            Progress = reader.ReadContentAsString();
                            break;
                    }
                }
                more = reader.Read();
            }
            // Closing the subtree leaves the outer reader on this element's end tag, or on the
            // element itself if it was empty. The outer Read moves past it, so the serializer
            // resumes at the next sibling.
            reader.Close();
            outer.Read();
        }

        /// <summary>
        /// The serializer has already written the wrapper element, so the fields go one level
        /// deeper, inside an element named after getMessageType(). Null or empty strings, a default
        /// Timestamp and the UNKNOWN state are left out. Read back into a new object, those
        /// properties stay null, DateTime.MinValue or UNKNOWN.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(this.getMessageType().ToString());
            if (!String.IsNullOrEmpty(Identifier))
                writer.WriteElementString("Identifier", Identifier);

            if (!String.IsNullOrEmpty(Description))
                writer.WriteElementString("Description", Description);

            if (!String.IsNullOrEmpty(Location))
                writer.WriteElementString("Location", Location);

            if (Timestamp != default(DateTime))
                writer.WriteElementString("Timestamp", Timestamp.ToString("o"));

            if (!String.IsNullOrEmpty(SourceEndpointId))
                writer.WriteElementString("SourceEndpointId", SourceEndpointId);

            if (!String.IsNullOrEmpty(Destination))
                writer.WriteElementString("Destination", Destination);

            if (!String.IsNullOrEmpty(Title))
                writer.WriteElementString("Title", Title);

            if (!String.IsNullOrEmpty(Size))
                writer.WriteElementString("Size", Size);

            if (EDownloadState.UNKNOWN != DownloadState)
                writer.WriteElementString("DownloadState", DownloadState.ToString());

            if (!String.IsNullOrEmpty(Status))
                writer.WriteElementString("Status", Status);

            if (!String.IsNullOrEmpty(Progress))
                writer.WriteElementString("Progress", Progress);

            writer.WriteEndElement();
        }

        public override String ToString()
        {
            return "File{mIdentifier='" + Identifier + "', mLocation='" + Location + "', mTimestamp='" + Timestamp + "', mSourceEndpointId='" + SourceEndpointId + "', mDestination='" + Destination + "', mTitle='" + Title + "', mSize='" + Size + "', mDownloadState='" + DownloadState + "', mStatus='" + Status + "', mProgress='" + Progress + "', mDescription='" + Description + "', mIncidentId='" + IncidentId + "'}";
        }

        /// <summary>
        /// Accepts any BaseFile, so instances of two different subclasses with the same field
        /// values compare equal.
        /// </summary>
        public override Boolean Equals(Object o)
        {
            if (this == o) return true;

            var file = o as BaseFile;

            if (file == null) return false;

            if (DownloadState != file.DownloadState) return false;

            if (!String.Equals(Identifier, file.Identifier)) return false;

            if (!String.Equals(Location, file.Location)) return false;

            // Boxed DateTime equality compares ticks only, so two timestamps with the same ticks
            // but a different Kind count as equal.
            if (!Equals(Timestamp, file.Timestamp)) return false;

            if (!String.Equals(SourceEndpointId, file.SourceEndpointId)) return false;

            if (!String.Equals(Destination, file.Destination)) return false;

            if (!String.Equals(Title, file.Title)) return false;

            if (!String.Equals(Size, file.Size)) return false;

            if (!String.Equals(Status, file.Status)) return false;

            if (!String.Equals(Progress, file.Progress)) return false;

            if (!String.Equals(IncidentId, file.IncidentId)) return false;

            return String.Equals(Description, file.Description);
        }

        /// <summary>
        /// Folds all twelve properties in the order listed, multiplying by 31 at each step. Nulls
        /// add 0, and the enum adds its own hash.
        /// </summary>
        public override Int32 GetHashCode()
        {
            int result = (Identifier != null ? Identifier.GetHashCode() : 0);
            result = 31 * result + (Location != null ? Location.GetHashCode() : 0);
            result = 31 * result + Timestamp.GetHashCode();
            result = 31 * result + (SourceEndpointId != null ? SourceEndpointId.GetHashCode() : 0);
            result = 31 * result + (Destination != null ? Destination.GetHashCode() : 0);
            result = 31 * result + (Title != null ? Title.GetHashCode() : 0);
            result = 31 * result + (Size != null ? Size.GetHashCode() : 0);
            result = 31 * result + DownloadState.GetHashCode();
            result = 31 * result + (Status != null ? Status.GetHashCode() : 0);
            result = 31 * result + (Progress != null ? Progress.GetHashCode() : 0);
            result = 31 * result + (Description != null ? Description.GetHashCode() : 0);
            result = 31 * result + (IncidentId != null ? IncidentId.GetHashCode() : 0);

            return result;
        }
    }
}
