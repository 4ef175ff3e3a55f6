/*
 * Adds the share settings page to the client's options dialog. The page is identified by the
 * ShareOptionsDialog Guid and a localized name. Stored properties are loaded each time the user
 * control is built and saved when changes are accepted.
 */
using Selmenex.Milestone.Sharing.Properties;
using System;
using VideoOS.Platform.Client;

namespace Selmenex.Milestone.Sharing.Client
{
    public class ShareOptionsDialogPlugin : OptionsDialogPlugin
    {
        public override Guid Id
        {
            get { return ShareDefinition.ShareOptionsDialog; }
        }

        public override string Name
        {
            get { return Resources.PluginName; }
        }

        public override void Init()
        {
            // Not used here
        }

        public override void Close()
        {
            // Not used here
        }

        public override OptionsDialogUserControl GenerateUserControl()
        {
            LoadProperties(true);
            return new ShareOptionsDialogUserControl();
        }

        public override bool SaveChanges()
        {
            SaveProperties(true);
            // Success is reported unconditionally, which matches GetLastSaveError always returning
            // an empty string.
            return true;
        }

        public override string GetLastSaveError()
        {
            return String.Empty;
        }
    }
}
