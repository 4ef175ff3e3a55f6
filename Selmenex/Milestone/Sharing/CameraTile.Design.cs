/*
 * Builds the tile's fixed layout: a bordered camera-name strip above a one-column, six-row grid
 * that holds the talkgroup title and name, a mute box, a share button and a talk button. It also
 * wires the share button's mouse handlers and the Load handler.
 */
namespace Selmenex.Milestone.Sharing {
    partial class CameraTile {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            // components stays null unless designer-added components register in it. Base disposal
            // runs in every case.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            labelCamera = new System.Windows.Forms.Label();
            labelTalkgroupTitle = new System.Windows.Forms.Label();
            labelTalkgroup = new System.Windows.Forms.Label();
            checkMute = new System.Windows.Forms.CheckBox();
            buttonShare = new System.Windows.Forms.Button();
            buttonPTT = new System.Windows.Forms.Button();
            panelGrid = new System.Windows.Forms.TableLayoutPanel();
            panel1 = new System.Windows.Forms.Panel();
            panelGrid.SuspendLayout();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // labelCamera
            // 
            labelCamera.AutoEllipsis = true;
            labelCamera.Dock = System.Windows.Forms.DockStyle.Top;
            labelCamera.ForeColor = System.Drawing.SystemColors.ButtonFace;
            labelCamera.Location = new System.Drawing.Point(0, 0);
            labelCamera.Margin = new System.Windows.Forms.Padding(1, 0, 1, 0);
            labelCamera.Name = "labelCamera";
            labelCamera.Size = new System.Drawing.Size(74, 18);
            labelCamera.TabIndex = 10;
            labelCamera.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelTalkgroupTitle
            // 
            labelTalkgroupTitle.Anchor = System.Windows.Forms.AnchorStyles.Top;
            labelTalkgroupTitle.AutoSize = true;
            labelTalkgroupTitle.ForeColor = System.Drawing.SystemColors.ButtonFace;
            labelTalkgroupTitle.Location = new System.Drawing.Point(9, 22);
            labelTalkgroupTitle.Margin = new System.Windows.Forms.Padding(2, 2, 2, 0);
            labelTalkgroupTitle.Name = "labelTalkgroupTitle";
            labelTalkgroupTitle.Size = new System.Drawing.Size(58, 13);
            labelTalkgroupTitle.TabIndex = 30;
            labelTalkgroupTitle.Text = global::Selmenex.Milestone.Sharing.Properties.Resources.TalkGroupLabel;
            labelTalkgroupTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelTalkgroup
            // 
            labelTalkgroup.Anchor = System.Windows.Forms.AnchorStyles.Top;
            labelTalkgroup.AutoEllipsis = true;
            labelTalkgroup.ForeColor = System.Drawing.SystemColors.ButtonFace;
            labelTalkgroup.Location = new System.Drawing.Point(1, 35);
            labelTalkgroup.Margin = new System.Windows.Forms.Padding(1, 0, 1, 2);
            labelTalkgroup.Name = "labelTalkgroup";
            labelTalkgroup.Size = new System.Drawing.Size(74, 17);
            labelTalkgroup.TabIndex = 40;
            labelTalkgroup.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // checkMute
            // 
            checkMute.Anchor = System.Windows.Forms.AnchorStyles.Top;
            checkMute.AutoSize = true;
            checkMute.ForeColor = System.Drawing.SystemColors.ButtonFace;
            checkMute.Location = new System.Drawing.Point(13, 56);
            checkMute.Margin = new System.Windows.Forms.Padding(2);
            checkMute.Name = "checkMute";
            checkMute.Size = new System.Drawing.Size(50, 17);
            checkMute.TabIndex = 50;
            checkMute.Text = global::Selmenex.Milestone.Sharing.Properties.Resources.MuteCheckBox;
            checkMute.UseVisualStyleBackColor = true;
            // 
            // buttonShare
            // 
            buttonShare.Anchor = System.Windows.Forms.AnchorStyles.Top;
            buttonShare.BackColor = System.Drawing.Color.DeepSkyBlue;
            buttonShare.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            buttonShare.Location = new System.Drawing.Point(8, 78);
            buttonShare.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            buttonShare.Name = "buttonShare";
            buttonShare.Size = new System.Drawing.Size(60, 23);
            buttonShare.TabIndex = 60;
            buttonShare.Tag = "DoNotThemeMe";
            buttonShare.Text = global::Selmenex.Milestone.Sharing.Properties.Resources.ShareVideoButton;
            buttonShare.UseVisualStyleBackColor = false;
            buttonShare.MouseDown += ButtonShare_MouseDown;
            buttonShare.MouseUp += ButtonShare_MouseUp;
            // 
            // buttonPTT
            // 
            buttonPTT.Anchor = System.Windows.Forms.AnchorStyles.Top;
            buttonPTT.BackColor = System.Drawing.Color.Red;
            buttonPTT.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            buttonPTT.Location = new System.Drawing.Point(18, 107);
            buttonPTT.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            buttonPTT.Name = "buttonPTT";
            buttonPTT.Size = new System.Drawing.Size(40, 38);
            buttonPTT.TabIndex = 70;
            buttonPTT.Tag = "DoNotThemeMe";
            buttonPTT.Text = global::Selmenex.Milestone.Sharing.Properties.Resources.TalkButton;
            buttonPTT.UseVisualStyleBackColor = false;
            // 
            // panelGrid
            // 
            panelGrid.AutoSize = true;
            panelGrid.ColumnCount = 1;
            panelGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            panelGrid.Controls.Add(panel1, 0, 0);
            panelGrid.Controls.Add(buttonPTT, 0, 5);
            panelGrid.Controls.Add(labelTalkgroupTitle, 0, 1);
            panelGrid.Controls.Add(buttonShare, 0, 4);
            panelGrid.Controls.Add(labelTalkgroup, 0, 2);
            panelGrid.Controls.Add(checkMute, 0, 3);
            panelGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            panelGrid.Location = new System.Drawing.Point(0, 0);
            panelGrid.Margin = new System.Windows.Forms.Padding(0);
            panelGrid.Name = "panelGrid";
            panelGrid.RowCount = 6;
            panelGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
            panelGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
            panelGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
            panelGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
            panelGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
            panelGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
            panelGrid.Size = new System.Drawing.Size(76, 148);
            panelGrid.TabIndex = 71;
            // 
            // panel1
            // 
            panel1.AutoSize = true;
            panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            panel1.Controls.Add(labelCamera);
            panel1.Dock = System.Windows.Forms.DockStyle.Top;
            panel1.Location = new System.Drawing.Point(0, 0);
            panel1.Margin = new System.Windows.Forms.Padding(0);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(76, 20);
            panel1.TabIndex = 0;
            // 
            // CameraTile
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            AutoSize = true;
            BackColor = System.Drawing.Color.Transparent;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Controls.Add(panelGrid);
            Margin = new System.Windows.Forms.Padding(0, 3, 1, 0);
            Name = "CameraTile";
            Size = new System.Drawing.Size(76, 148);
            Tag = "";
            Load += TalkGroupTile_Load;
            panelGrid.ResumeLayout(false);
            panelGrid.PerformLayout();
            panel1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelTalkgroupTitle;
        private System.Windows.Forms.Label labelTalkgroup;
        private System.Windows.Forms.CheckBox checkMute;
        private System.Windows.Forms.Button buttonShare;
        /// <summary>
        /// labelCamera and buttonPTT are internal rather than private, so other code in the
        /// assembly can reach them.
        /// </summary>
        internal System.Windows.Forms.Label labelCamera;
        internal System.Windows.Forms.Button buttonPTT;
        private System.Windows.Forms.TableLayoutPanel panelGrid;
        private System.Windows.Forms.Panel panel1;
    }
}
