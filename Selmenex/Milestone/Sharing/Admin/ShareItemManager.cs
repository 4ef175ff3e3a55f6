/*
 * Backs the host's item list for one kind with stored plug-in configurations. Listing, fetching,
 * saving and deleting all go through Configuration.Instance under the share plug-in id.
 * GenerateDetailUserControl must run before FillUserControl, which keeps the shown item.
 * ValidateAndSaveUserControl then copies the control's edits into that item and saves it.
 * ClearUserControl forgets the item, so a later save writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Admin;

namespace Selmenex.Milestone.Sharing.Admin
{
    /// <summary>
    /// Admin side of the share items: the host lists, creates and deletes them through this
    /// manager and edits the selected one in a <see cref="ConfigUserControl"/>.
    /// </summary>
    public class ShareItemManager : ItemManager, IDisposable
    {
        /// <summary>
        /// The item kind used to filter GetItems and GetItem.
        /// </summary>
        private readonly Guid kind;
        private ConfigUserControl userControl;
        private Item currentItem;

        public ShareItemManager(Guid kind)
        {
            this.kind = kind;
        }

        public override UserControl GenerateDetailUserControl()
        {
            userControl = new ConfigUserControl();
            userControl.ConfigurationChangedByUser += OnUserChange;
            return userControl;
        }

        public override void FillUserControl(Item item)
        {
            currentItem = item;
            userControl.FillContent(item);
        }

        public override void ClearUserControl()
        {
            currentItem = null;
            userControl?.ClearContent();
        }

        public override bool ValidateAndSaveUserControl()
        {
            if (currentItem != null)
            {
                userControl.UpdateItem(currentItem);
                Configuration.Instance.SaveItemConfiguration(ShareDefinition.SharePluginId, currentItem);
            }
            // Reports success in every case, so the host never holds the user on this page;
            // without a current item nothing is saved.
            return true;
        }

        public override List<Item> GetItems()
        {
            return Configuration.Instance.GetItemConfigurations(ShareDefinition.SharePluginId, null, kind);
        }

        public override Item GetItem(FQID fqid)
        {
            return Configuration.Instance.GetItemConfiguration(ShareDefinition.SharePluginId, kind, fqid.ObjectId);
        }

        /// <summary>
        /// A new share of the given camera, labelled with the camera's name cut to the label's
        /// length.
        /// </summary>
        public override Item CreateItem(Item parentItem, FQID suggestedFQID)
        {
            // A null camera name counts as empty. A longer name keeps only its first
            // CaneraLabelMaxLen characters: with a limit of 8, "Entrance North" becomes
            // "Entrance".
            string name = parentItem.Name ?? string.Empty;
            var share = new ShareItem(suggestedFQID, parentItem)
            {
                CameraLabel = name.Length > ShareItem.CaneraLabelMaxLen ? name.Substring(0, ShareItem.CaneraLabelMaxLen) : name
            };
            // The new item is stored at once, before the host shows it, so it persists even if the
            // user then leaves without saving.
            Configuration.Instance.SaveItemConfiguration(ShareDefinition.SharePluginId, share.BaseItem);
            return share.BaseItem;
        }

        public override void DeleteItem(Item item)
        {
            Configuration.Instance.DeleteItemConfiguration(ShareDefinition.SharePluginId, item);
        }

        public void Dispose()
        {
            userControl?.Dispose();
            // Clearing the field lets ClearUserControl run after disposal, since it only calls the
            // control through a null check.
            userControl = null;
        }
    }
}
