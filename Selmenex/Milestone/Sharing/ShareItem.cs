using System;
using System.Globalization;
using VideoOS.Platform;

namespace Selmenex.Milestone.Sharing
{
    /// <summary>
    /// Item of configuration data.
    /// </summary>
    public sealed class ShareItem
    {
        /// <summary>
        /// Define the property name with which the Camera ID is associated.
        /// </summary>
        internal const string CameraIDProperty = "CameraId";
        /// <summary>
        /// Define the property name with which the Cell Position is associated.
        /// </summary>
        internal const string CellPositionProperty = "CellPosition";
        /// <summary>
        /// Define the property name with which the Camera Label is associated.
        /// </summary>
        internal const string CameraLabelProperty = "CameraLabel";

        /// <summary>
        /// Define the property name with which the Talkgroup field is associated.
        /// </summary>
        internal const string TalkgroupProperty = "Talkgroup";

        /// <summary>
        /// Temporary metadata hack to limit the size of the camera iten to 12 characters
        /// </summary>
        internal const int CaneraLabelMaxLen = 12;

        private Item camera;
        private Item share;

        /// <summary>
        /// Only the setter of the chosen field renames the entry; with CameraLabel, setting Camera
        /// or CameraId leaves Name unchanged.
        /// </summary>
        internal static Field NameSource { get; } = Field.CameraLabel;

        internal enum Field
        {
            CameraID,
            CameraLabel,
            CameraName,
            Talkgroup
        }

        /// <summary>
        /// Create a new <see cref="ShareItem"/> configuration item.
        /// </summary>
        /// <param name="suggestedId">Suggested identifier for the object.</param>
        /// <param name="camera">Item of Camera to associate this configuration with.</param>
        public ShareItem(FQID suggestedId, Item camera)
        {
            share = new Item(suggestedId, null);
            Camera = camera;
        }

        /// <summary>
        /// Create a new <see cref="ShareItem"/> configuration item.
        /// </summary>
        /// <param name="shareItem">Item definition.</param>
        public ShareItem(Item shareItem)
        {
            // A stored camera id is the only mark that tells a share entry apart from any other
            // item.
            if (!shareItem.Properties.ContainsKey(CameraIDProperty))
            {
                throw new ArgumentException("Item argument is not a ShareItem.", nameof(shareItem));
            }

            // The item is wrapped, not copied, so every setter writes straight into the caller's
            // item.
            share = shareItem;
        }


        /// <summary>
        /// Get or set the Name of the Sharing item. When the object is constructed it is suggested that a name be provided. If none
        /// is provided then the Camera's name will be used to initialize the Name. The camera association can be updated at any time as well.
        /// </summary>
        public string Name
        {
            get => share.Name;
            set => share.Name = value;
        }

        /// <summary>
        /// Get or set the associated Camera ID
        /// </summary>
        public FQID CameraId
        {
            get
            {
                // Throws KeyNotFoundException when the entry has no camera id, which can happen
                // for an item created with the first constructor if the camera was never set.
                return new FQID(share.Properties[CameraIDProperty]);
            }

            set
            {
                share.Properties[CameraIDProperty] = value.ToXmlNode().OuterXml;
                // The cached camera is looked up again for the new id.
                camera = null;

                if (NameSource == Field.CameraID)
                {
                    share.Name = value.ToString();
                }
            }
        }

        /// <summary>
        /// Get or set the associated Camera item.
        /// </summary>
        public Item Camera
        {
            get
            {
                if (camera == null)
                {
                    // An entry without a stored camera id leaves the cache null, so the lookup is
                    // retried on every read until an id is stored.
                    if (share.Properties.ContainsKey(CameraIDProperty))
                    {
                        var associatedId = new FQID(share.Properties[CameraIDProperty]);
                        camera = Configuration.Instance.GetItem(associatedId);
                    }
                }

                return camera;
            }

            set
            {
                // The cached camera is replaced here; setting CameraId clears it instead.
                camera = value;
                // A null camera throws here after the cache has already been set to null.
                share.Properties[CameraIDProperty] = camera.FQID.ToXmlNode().OuterXml;

                if (NameSource == Field.CameraID)
                {
                    share.Name = camera.FQID.ToString();
                }
                else
                {
                    if (NameSource == Field.CameraName)
                    {
                        share.Name = camera.Name;
                    }
                }
            }
        }

        /// <summary>
        /// The cell position
        /// </summary>
        public double CellPosition
        {
            // A missing or unparsable value reads as 0, so 0 cannot be told apart from an unset
            // position.
            get => share.Properties.TryGetValue(CellPositionProperty, out string cellPosition) &&
                   double.TryParse(cellPosition, NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
                ? value
                : 0;

            // Invariant culture keeps the stored text readable on machines whose decimal separator
            // is a comma, for example "2.5" rather than "2,5".
            set => share.Properties[CellPositionProperty] = value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Get or set the camera label.
        /// </summary>
        public string CameraLabel
        {
            get => share.Properties.TryGetValue(CameraLabelProperty, out string label) ? label : null;

            set
            {
                // The label is stored as given; CaneraLabelMaxLen is not applied here, so a null
                // or over-long value is kept.
                share.Properties[CameraLabelProperty] = value;

                if (NameSource == Field.CameraLabel)
                {
                    // A null label also clears the entry's name.
                    share.Name = value;
                }
            }
        }

        /// <summary>
        /// Get or set the Talkgroup field
        /// </summary>
        public string Talkgroup
        {
            get => share.Properties.TryGetValue(TalkgroupProperty, out string talkgroup) ? talkgroup : null;

            set
            {
                share.Properties[TalkgroupProperty] = value;

                if (NameSource == Field.Talkgroup)
                {
                    share.Name = value;
                }
            }
        }

        /// <summary>
        /// Get the base <see cref="Item"/> underlying this object.
        /// </summary>
        public Item BaseItem => share;

        /// <summary>
        /// Display name of this object.
        /// </summary>
        /// <returns>Display name of this object.</returns>
        public override string ToString()
        {
            return Name;
        }

    }

}
