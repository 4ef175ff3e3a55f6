/*
 * A WinForms control edits one share: it shows the camera name read-only, lets the user edit the
 * camera label and talkgroup, and lists every share in cell-position order. FillContent must run
 * first, because it sets the share field that UpdateItem and the event handlers read. It loads
 * that share and all others from Configuration, spreads out crowded positions, and then wires the
 * handlers. Edits and scrollbar moves raise ConfigurationChangedByUser and move the current row
 * within the list. UpdateItem then writes the text fields back and gives the share a CellPosition
 * between its new neighbours in the list.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.UI;

namespace Selmenex.Milestone.Sharing.Admin
{
    public class ConfigUserControl : UserControl
    {
        /// <summary>
        /// Gap used when a share is placed before the first or after the last neighbour. A tenth of
        /// it is the "too close" threshold in AdjustCellPos.
        /// </summary>
        private const double Spacing = 1000;
        /// <summary>
        /// The share being edited, set by FillContent; FindCurrentShareInList and UpdateItem read
        /// it.
        /// </summary>
        private ShareItem share;
        internal event EventHandler ConfigurationChangedByUser;

        private IContainer components;
        private TextBox textTalkgroupName;
        private Label labelTalkgroupName;
        private Label labelCameraName;
        private TextBox textCameraName;
        private Label labelCameraLabel;
        private TextBox textCameraLabel;
        private Label labelOrdering;
        private ListView listOrdering;
        private VScrollBar vScrollBar;

        public ConfigUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the text box that matches ShareItem.NameSource, or null for any other source.
        /// </summary>
        internal string DisplayName
        {
            get
            {
                if (ShareItem.NameSource == ShareItem.Field.CameraLabel)
                {
                    return textCameraLabel.Text;
                }
                if (ShareItem.NameSource == ShareItem.Field.Talkgroup)
                {
                    return textTalkgroupName.Text;
                }
                return null;
            }
        }

        internal void OnUserChange(object sender, EventArgs e)
        {
            ConfigurationChangedByUser?.Invoke(sender, e);
        }


        internal void FillContent(Item item)
        {
            ShareItem adjacentBefore = null;
            ShareItem currentShare = null;
            ShareItem adjacentAfter = null;
            using (new WaitCursor())
            {
                // Handlers are detached while fields are filled in code, so that loading does not
                // count as a user change; they are attached again once loading is done.
                textCameraLabel.TextChanged -= ShareNameText_TextChanged;
                textTalkgroupName.TextChanged -= ShareNameText_TextChanged;
                vScrollBar.Scroll -= VScrollBar_Scroll;
                listOrdering.SelectedIndexChanged -= ListOrdering_SelectedIndexChanged;

                share = new ShareItem(item);

                textCameraName.Text = share.Camera?.Name;
                textCameraLabel.Text = share.CameraLabel;
                textTalkgroupName.Text = share.Talkgroup;

                // Reads every share configuration and sorts it ascending by CellPosition, so the
                // order of list rows is the order of cells.
                var shares = 
                    Configuration.Instance
                        .GetItemConfigurations(ShareDefinition.SharePluginId, null, ShareDefinition.ShareKind)
                        .Select(i => new ShareItem(i))
                        .OrderBy(s => s.CellPosition)
                        .ToArray();

                // With fewer than two shares there is nothing to reorder, so the ordering list and
                // scrollbar are hidden.
                if (shares.Length < 2)
                {
                    listOrdering.Visible = false;
                    labelOrdering.Visible = false;
                    vScrollBar.Visible = false;
                    vScrollBar.Enabled = false;
                }
                else
                {
                    listOrdering.Visible = true;
                    labelOrdering.Visible = true;
                    vScrollBar.Visible = true;
                    vScrollBar.Enabled = true;

                    foreach (ShareItem s in shares)
                    {
                        // Subitem order matches the columns (label, talkgroup, camera name); Tag
                        // keeps the ShareItem so other methods can read it back from the row.
                        ListViewItem lvi = new ListViewItem(new[] { s.CameraLabel, s.Talkgroup, s.Camera.Name }) {Tag = s};
                        listOrdering.Items.Add(lvi);
                        if (s.BaseItem.FQID.EqualGuids(item.FQID))
                        {
                            currentShare = s;
                        }
                        else if (currentShare == null)
                        {
                            // Keeps being overwritten until the current share is found, so it ends
                            // up as the row just before it; adjacentAfter takes only the first row
                            // after it.
                            adjacentBefore = s;
                        }
                        else if (adjacentAfter == null)
                        {
                            adjacentAfter = s;
                        }
                    }

                    // May move the current share's position away from a neighbour that is too
                    // close, and raises a change if it does.
                    AdjustCellPos(adjacentBefore, currentShare, adjacentAfter);
                }

                var lvi1 = FindCurrentShareInList();

                // The scrollbar value is a row index from 0 to Count - 1. LargeChange 1 keeps
                // Maximum reachable, since a WinForms scrollbar can only reach Maximum -
                // LargeChange + 1.
                vScrollBar.Minimum = 0;
                vScrollBar.Maximum = listOrdering.Items.Count - 1;
                vScrollBar.LargeChange = 1;
                if (lvi1 != null)
                {
                    lvi1.EnsureVisible();
                    lvi1.Selected = true;
                    vScrollBar.Value = lvi1.Index;
                }

                textCameraLabel.TextChanged += ShareNameText_TextChanged;
                textTalkgroupName.TextChanged += ShareNameText_TextChanged;
                vScrollBar.Scroll += VScrollBar_Scroll;
                listOrdering.SelectedIndexChanged += ListOrdering_SelectedIndexChanged;

                Dump();
            }
        }

        internal void UpdateItem(Item item)
        {
            using (new WaitCursor())
            {
                share.Talkgroup = textTalkgroupName.Text;
                share.CameraLabel = textCameraLabel.Text;

                ShareItem adjacentBefore = null;
                ShareItem currentShare = null;
                ShareItem adjacentAfter = null;
                // Walks rows in their present order, which the user may have changed, to find the
                // rows just before and just after the current share.
                foreach (ListViewItem obj in listOrdering.Items)
                {
                    ShareItem s = (ShareItem)obj.Tag;
                    if (currentShare != null)
                    {
                        adjacentAfter = s;
                        break;
                    }
                    
                    if (s.BaseItem.FQID.EqualGuids(item.FQID))
                    {
                        currentShare = s;
                    }
                    else
                    {
                        adjacentBefore = s;
                    }
                }

                // At the top of the list it goes one Spacing below the next row, at the bottom one
                // Spacing above the previous row, and in between at the midpoint. For example,
                // neighbours at 1000 and 2000 give 1500. If it is the only row, it gets 0.
                if (adjacentBefore == null && adjacentAfter != null)
                {
                    share.CellPosition = adjacentAfter.CellPosition - Spacing;
                }
                else if (adjacentAfter == null && adjacentBefore != null)
                {
                    share.CellPosition = adjacentBefore.CellPosition + Spacing;
                }
                else if (adjacentBefore != null && adjacentAfter != null)
                {
                    share.CellPosition = (adjacentAfter.CellPosition + adjacentBefore.CellPosition)/2;
                }
                else
                {
                    share.CellPosition = 0;
                }

                // The name comes from the field chosen by NameSource; if none matches, the
                // camera's FQID text is used.
                share.Name =
                    ShareItem.NameSource == ShareItem.Field.Talkgroup
                        ? share.Talkgroup
                        : ShareItem.NameSource == ShareItem.Field.CameraLabel
                            ? share.CameraLabel
                            : ShareItem.NameSource == ShareItem.Field.CameraName
                                ? share.Camera.Name
                                : share.Camera.FQID.ToString();

                Dump();
            }
        }

        internal void ClearContent()
        {
            textCameraLabel.Text = string.Empty;
            textTalkgroupName.Text = string.Empty;
            textCameraName.Text = string.Empty;
            listOrdering.Items.Clear();
        }

        private void ShareNameText_TextChanged(object sender, EventArgs e)
        {
            if (listOrdering.Visible)
            {
                var lvi = FindCurrentShareInList();
                // Sender decides the column: the label goes to subitem 0 and the talkgroup to
                // subitem 1, as laid out in FillContent.
                if (textCameraLabel == sender)
                {
                    lvi.SubItems[0].Text = textCameraLabel.Text;
                }
                else if (textTalkgroupName == sender)
                {
                    lvi.SubItems[1].Text = textTalkgroupName.Text;
                }
            }
            // Raised whether or not the ordering list is shown, so every edit counts as a change.
            OnUserChange(this, new EventArgs());
        }

        private void VScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            int index = vScrollBar.Value;
            ListViewItem lvi = FindCurrentShareInList();
            if (lvi != null && lvi.Index != index)
            {
                // Removing first means index is counted without this row. Because Maximum is Count
                // - 1, every Value is a valid insert position. The row is out of the list between
                // the two, so the selection handler is detached around them.
                listOrdering.SelectedIndexChanged -= ListOrdering_SelectedIndexChanged;
                lvi.Remove();
                listOrdering.Items.Insert(index, lvi);
                listOrdering.SelectedIndexChanged += ListOrdering_SelectedIndexChanged;
                lvi.Selected = true;
                lvi.EnsureVisible();
                listOrdering.Select(); //needed to retain selection
                OnUserChange(this, new EventArgs());
            }
        }

        /// <summary>
        /// Pins the selection to the current share's row, so clicking another row cannot change
        /// which share moves. The handler is detached while the selection is set, so the change
        /// does not fire it again.
        /// </summary>
        private void ListOrdering_SelectedIndexChanged(object sender, EventArgs e)
        {
            var lvi = FindCurrentShareInList();
            listOrdering.SelectedIndexChanged -= ListOrdering_SelectedIndexChanged;
            lvi.Selected = true;
            listOrdering.SelectedIndexChanged += ListOrdering_SelectedIndexChanged;
        }

        /// <summary>
        /// Matches rows by the FQID GUIDs of the edited share. Returns null when no row matches,
        /// for example after ClearContent.
        /// </summary>
        private ListViewItem FindCurrentShareInList()
        {
            for (int i = 0; i < listOrdering.Items.Count; i++)
            {
                ListViewItem lvi = listOrdering.Items[i];
                if (((ShareItem) lvi.Tag).BaseItem.FQID.EqualGuids(share.BaseItem.FQID))
                {
                    return lvi;
                }
            }

            return null;
        }

        /// <summary>
        /// A neighbour is too close if it is within a tenth of the gap. Example: before 1000, after
        /// 2000, current 1950. The total is 1000 and diff1 is 50, which is under 100, so current
        /// moves to 1500. With no before row, after 2000 and current 1950 also differ by 50, under
        /// 100, so current becomes 1000.
        /// </summary>
        private void AdjustCellPos(ShareItem before, ShareItem current, ShareItem after)
        {
            if (before == null)
            {
                if (after.CellPosition - current.CellPosition < Spacing/10)
                {
                    current.CellPosition = after.CellPosition - Spacing;
                    OnUserChange(this, new EventArgs());
                }
            }
            else if (after == null)
            {
                if (current.CellPosition - before.CellPosition < Spacing/10)
                {
                    current.CellPosition = before.CellPosition + Spacing;
                    OnUserChange(this, new EventArgs());
                }
            }
            else
            {
                double total = after.CellPosition - before.CellPosition;
                double diff1 = after.CellPosition - current.CellPosition;
                if (diff1 < total/10 || total - diff1 < total/10)
                {
                    current.CellPosition = before.CellPosition + total/2;
                    OnUserChange(this, new EventArgs());
                }
            }
        }

        private void Dump()
        {
            for (int i = 0; i < listOrdering.Items.Count; i++)
            {
                _ = (ShareItem)listOrdering.Items[i].Tag;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The layout places the fields at fixed points. TabIndex values set the tab order: camera
        /// name, label, talkgroup, scrollbar, list. The camera label accepts at most 16 characters.
        /// </summary>
        private void InitializeComponent()
        {
            textTalkgroupName = new TextBox();
            labelTalkgroupName = new Label();
            labelCameraName = new Label();
            textCameraName = new TextBox();
            labelCameraLabel = new Label();
            textCameraLabel = new TextBox();
            labelOrdering = new Label();
            listOrdering = new ListView();
            vScrollBar = new VScrollBar();
            ColumnHeader columnCameraLabel = new ColumnHeader();
            ColumnHeader columnTalkgroup = new ColumnHeader();
            ColumnHeader columnCameraName = new ColumnHeader();
            SuspendLayout();
            // 
            // textTalkgroupName
            // 
            textTalkgroupName.Location = new Point(156, 61);
            textTalkgroupName.Name = "textTalkgroupName";
            textTalkgroupName.Size = new Size(281, 20);
            textTalkgroupName.TabIndex = 50000;
            // 
            // labelTalkgroupName
            // 
            labelTalkgroupName.AutoSize = true;
            labelTalkgroupName.Location = new Point(13, 64);
            labelTalkgroupName.Name = "labelTalkgroupName";
            labelTalkgroupName.Size = new Size(137, 13);
            labelTalkgroupName.TabIndex = 40000;
            labelTalkgroupName.Text = Properties.Resources.labelTalkgroupName;
            // 
            // labelCameraName
            // 
            labelCameraName.AutoSize = true;
            labelCameraName.Location = new Point(13, 12);
            labelCameraName.Name = "labelCameraName";
            labelCameraName.Size = new Size(93, 13);
            labelCameraName.TabIndex = 0;
            labelCameraName.Text = Properties.Resources.labelCameraName;
            // 
            // textCameraName
            // 
            textCameraName.Location = new Point(156, 9);
            textCameraName.MaxLength = 1000;
            textCameraName.Name = "textCameraName";
            textCameraName.ReadOnly = true;
            textCameraName.Size = new Size(281, 20);
            textCameraName.TabIndex = 10000;
            textCameraName.WordWrap = false;
            // 
            // labelCameraLabel
            // 
            labelCameraLabel.AutoSize = true;
            labelCameraLabel.Location = new Point(13, 38);
            labelCameraLabel.Name = "labelCameraLabel";
            labelCameraLabel.Size = new Size(53, 13);
            labelCameraLabel.TabIndex = 20000;
            labelCameraLabel.Text = Properties.Resources.labelCameraLabel;
            // 
            // textCameraLabel
            // 
            textCameraLabel.Location = new Point(156, 35);
            textCameraLabel.MaxLength = 16;
            textCameraLabel.Multiline = true;
            textCameraLabel.Name = "textCameraLabel";
            textCameraLabel.Size = new Size(67, 20);
            textCameraLabel.TabIndex = 30000;
            textCameraLabel.WordWrap = false;
            // 
            // labelOrdering
            // 
            labelOrdering.AutoSize = true;
            labelOrdering.Location = new Point(13, 90);
            labelOrdering.Name = "labelOrdering";
            labelOrdering.Size = new Size(67, 13);
            labelOrdering.TabIndex = 60000;
            labelOrdering.Text = Properties.Resources.labelOrdering;
            // 
            // listOrdering
            // 
            listOrdering.Columns.AddRange(new[] { columnCameraLabel, columnTalkgroup, columnCameraName });
            listOrdering.FullRowSelect = true;
            listOrdering.GridLines = true;
            listOrdering.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            listOrdering.HideSelection = false;
            listOrdering.Location = new Point(157, 90);
            listOrdering.MultiSelect = false;
            listOrdering.Name = "listOrdering";
            listOrdering.ShowItemToolTips = true;
            listOrdering.Size = new Size(280, 188);
            listOrdering.TabIndex = 80000;
            listOrdering.UseCompatibleStateImageBehavior = false;
            listOrdering.View = View.Details;
            // 
            // columnCameraLabel
            // 
            columnCameraLabel.Text = Properties.Resources.OrderingCol1;
            // 
            // columnTalkgroup
            // 
            columnTalkgroup.Text = Properties.Resources.OrderingCol2;
            columnTalkgroup.Width = 80;
            // 
            // columnCameraName
            // 
            columnCameraName.Text = Properties.Resources.OrderingCol3;
            columnCameraName.Width = 136;
            // 
            // vScrollBar
            // 
            vScrollBar.Location = new Point(125, 131);
            vScrollBar.Name = "vScrollBar";
            vScrollBar.Size = new Size(25, 35);
            vScrollBar.TabIndex = 70000;
            vScrollBar.TabStop = true;
            // 
            // ConfigUserControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            Controls.Add(vScrollBar);
            Controls.Add(listOrdering);
            Controls.Add(labelOrdering);
            Controls.Add(textCameraLabel);
            Controls.Add(labelCameraLabel);
            Controls.Add(textCameraName);
            Controls.Add(textTalkgroupName);
            Controls.Add(labelTalkgroupName);
            Controls.Add(labelCameraName);
            Name = "ConfigUserControl";
            Size = new Size(462, 281);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
