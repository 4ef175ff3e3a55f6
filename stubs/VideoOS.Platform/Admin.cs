// Stand-in for the administration part of the video management client's plug-in SDK
// (VideoOS.Platform.Admin, .Background, .UI): the manager behind a plug-in's item kind, the
// background plug-in kind and the wait cursor. See Platform.cs.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace VideoOS.Platform.Admin
{
    /// <summary>
    /// Edits the items of one kind: the host lists them, creates and deletes them, and shows the
    /// manager's page for the selected one, saving it when the user asks.
    /// </summary>
    public abstract class ItemManager
    {
        /// <summary>
        /// Raised when the user changed the page, so the host offers to save.
        /// </summary>
        public event EventHandler ConfigurationChangedByUser;

        public abstract UserControl GenerateDetailUserControl();
        public abstract void FillUserControl(Item item);
        public abstract void ClearUserControl();
        public abstract bool ValidateAndSaveUserControl();
        public abstract List<Item> GetItems();
        public abstract Item GetItem(FQID fqid);
        public abstract Item CreateItem(Item parentItem, FQID suggestedFQID);
        public abstract void DeleteItem(Item item);

        protected void OnUserChange(object sender, EventArgs e)
        {
            ConfigurationChangedByUser?.Invoke(sender, e);
        }
    }
}

namespace VideoOS.Platform.Background
{
    public abstract class BackgroundPlugin
    {
    }
}

namespace VideoOS.Platform.UI
{
    /// <summary>
    /// Shows the wait cursor until disposed.
    /// </summary>
    public sealed class WaitCursor : IDisposable
    {
        private readonly Cursor mPrevious = Cursor.Current;

        public WaitCursor()
        {
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = mPrevious;
        }
    }
}
