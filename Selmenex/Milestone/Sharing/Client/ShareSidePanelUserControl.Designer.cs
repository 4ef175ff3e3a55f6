namespace Selmenex.Milestone.Sharing.Client
{
    partial class ShareSidePanelUserControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonRollup = new System.Windows.Forms.Button();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // mainPanel
            // 
            this.mainPanel.AutoScroll = true;
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.mainPanel.Location = new System.Drawing.Point(0, 19);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new System.Drawing.Size(248, 408);
            this.mainPanel.TabIndex = 0;
            // 
            // buttonRollup
            // 
            this.buttonRollup.Enabled = false;
            this.buttonRollup.Location = new System.Drawing.Point(0, 0);
            this.buttonRollup.Name = "buttonRollup";
            this.buttonRollup.Size = new System.Drawing.Size(23, 21);
            this.buttonRollup.TabIndex = 1;
            this.buttonRollup.Text = global::Selmenex.Milestone.Sharing.Properties.Resources.Expand;
            this.buttonRollup.UseVisualStyleBackColor = true;
            this.buttonRollup.Visible = false;
            this.buttonRollup.Click += new System.EventHandler(this.ButtonRollup_Click);
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Location = new System.Drawing.Point(222, 0);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(23, 21);
            this.buttonRefresh.TabIndex = 2;
            this.buttonRefresh.Text = global::Selmenex.Milestone.Sharing.Properties.Resources.buttonRefresh;
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.ButtonRefresh_Click);
            // 
            // ShareSidePanelUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.buttonRollup);
            this.Controls.Add(this.mainPanel);
            this.Font = new System.Drawing.Font("Arial", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "ShareSidePanelUserControl";
            this.Size = new System.Drawing.Size(248, 427);
            this.Load += new System.EventHandler(this.ShareSidePanelUserControl_Load);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel mainPanel;
        private System.Windows.Forms.Button buttonRollup;
        private System.Windows.Forms.Button buttonRefresh;
    }
}
