/*
 * Provides an options page for logging a sharing session on and off, holding the server, user,
 * password and VPN settings. Init fills the fields from the stored logon properties, and Close
 * writes them back, dropping both passwords unless the remember box is checked. The login button
 * either logs off an existing session on the UI thread, or validates the URIs and hands the
 * collected properties to loginWorker. When loginWorker finishes with a CONNECTED session, it
 * starts paneInitWorker, and only that worker's completion switches the button to logout text.
 * Status text from the session, the VPN listener and Display reaches labelStatus through
 * BeginInvoke.
 */
using Selmenex.Commons;
using Selmenex.Milestone.Sharing.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace Selmenex.Milestone.Sharing.Client
{
    /// <summary>
    /// Implements IStatusDisplay because the control passes itself to LogOn, which can then push
    /// progress text into labelStatus while running on the worker thread.
    /// </summary>
    public class ShareOptionsDialogUserControl : OptionsDialogUserControl, IStatusDisplay
    {
        // after adding an MIP control deleting it results in an error (deleting control) -
        // probably because it is not saved in designer generated file.
        // works better if we do not use designer generated file at all

        private readonly VpnInfoListener     vpnListener;
        /// <summary>
        /// Runs LogOn off the UI thread, taking as its argument the LogonProps built and validated
        /// by ButtonLogin_Click.
        /// </summary>
        private readonly BackgroundWorker    loginWorker;
        /// <summary>
        /// Started only from loginWorker's completion handler, after a session has reached
        /// CONNECTED.
        /// </summary>
        private readonly BackgroundWorker    paneInitWorker;


        public ShareOptionsDialogUserControl()
        {
            InitializeComponent();
            vpnListener = new VpnInfoListener(this.OnVpnError, this.OnVpnStatus);
            loginWorker = new BackgroundWorker();
            paneInitWorker = new BackgroundWorker();
            // LogOn is not wrapped in a try block here, so anything it throws reaches
            // RunWorkerCompleted as args.Error.
            loginWorker.DoWork += new DoWorkEventHandler((sndr, args) => { ShareSidePanelPlugin.LogOn((LogonProps)args.Argument, vpnListener, this); } );
            loginWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sndr, args) =>
            {
                Cursor = Cursors.Default;
                // On failure the label returns to its initial resource text and the button keeps
                // its login text, so the user can retry straight away.
                if (args.Error != null)
                {
                    labelStatus.Text = Resources.labelStatus;
                    Cursor = Cursors.Default;
                    EnvironmentManager.Instance.Log(true, Resources.MessageBoxCaption, Resources.LoginFailure + args.Error);
                    // A LoginException whose message contains "401" (the server refused the user
                    // name or password) gets the server-details message.
                    // Any other error shows as type name, Colon resource, then message.
                    string message = args.Error is Selmenex.Commons.Session.LoginException && args.Error.Message.Contains("401")
                                   ? Resources.BadServerSpecs
                                   : args.Error.GetType().Name + Resources.Colon + args.Error.Message;
                    MessageBox.Show(this, message, Resources.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // A logon that ends without an error but leaves no session is treated like a
                // failure, except that no message is shown.
                if (ShareSidePanelPlugin.Session == null)
                {
                    labelStatus.Text = Resources.labelStatus;
                    Cursor = Cursors.Default;
                    return;
                }
                // The enum name replaces any progress text that the Status setter wrote during the
                // logon.
                labelStatus.Text = ShareSidePanelPlugin.Session.SessionStatus.ToString();
                if (ShareSidePanelPlugin.Session.SessionStatus == SessionStatus.CONNECTED)
                {
                    Cursor = Cursors.WaitCursor;
                    // The side panel is prepared only for a CONNECTED session. The wait cursor stays
                    // until paneInitWorker completes.
                    paneInitWorker.RunWorkerAsync();
                }
                else
                    Cursor = Cursors.Default;
            });
            // The exception is caught inside DoWork, so RunWorkerCompleted sees no Error and still
            // switches the button to logout text.
            paneInitWorker.DoWork += new DoWorkEventHandler((sndr, args) => {
                try
                {
                    ShareSidePanelPlugin.InitializePanel();
                }
                catch (Exception ex)
                {
                    EnvironmentManager.Instance.Log(nameof(ShareOptionsDialogUserControl), true, nameof(ShareSidePanelPlugin.InitializePanel), ex.ToString());
                    // Shown on the control's own thread, not the worker's.
                    Invoke(new Action(() => MessageBox.Show(this, Resources.PanelInitError, Resources.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error)));
                }
            });
            paneInitWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sndr, args) =>
            {
                Cursor = Cursors.Default;
                // This is the only place where a fresh logon turns the button into a logout
                // button.
                if (!args.Cancelled && args.Error == null)
                {
                    buttonLogin.Text = Resources.LogoutButton;
                }
            });
        }


        /// <summary>
        /// Write-only, and may be set from the worker thread. The text is picked on the caller's
        /// thread, and only the label write is marshalled.
        /// </summary>
        public SessionStatus Status
        {
            set
            {
                // Known states map to progress texts, e.g. RECONNECTING gives "Reconnecting...". Any
                // other value shows its enum name.
                var text = value == SessionStatus.RECONNECTING   ? "Reconnecting..."
                         : value == SessionStatus.CONNECTING     ? "Connecting..."
                         : value == SessionStatus.CONNECTED       ? "Loading system..."
                         : value == SessionStatus.STOPPING    ? "Stopping..."
                         : value == SessionStatus.AUTHENTICATING      ? "Authenticating..."
                         : value.ToString();
                // BeginInvoke queues the write without blocking the caller. Calling Update
                // repaints the label at once, before the UI thread returns to its message loop.
                BeginInvoke(new Action(()=> 
                    {
                        labelStatus.Text = text;
                        this.labelStatus.Update();
                    }) );
            }
        }


        /// <summary>
        /// Restores the logout state when a session is already CONNECTED, then loads the stored
        /// properties. The saved password is only filled in when Remember is set.
        /// </summary>
        public override void Init()
        {
            if (ShareSidePanelPlugin.Session != null && ShareSidePanelPlugin.Session.SessionStatus == SessionStatus.CONNECTED)
            {
                buttonLogin.Text = Resources.LogoutButton;
                labelStatus.Text = ShareSidePanelPlugin.Session.SessionStatus.ToString();
            }
            var props = ShareSidePanelPlugin.GetLogonProps();
            serverUriText.Text   = props.Server;
            checkAutoLogin.Checked = props.AutoLogin;
            userNameText.Text    = props.User;
            checkPassword.Checked = props.Remember;
            if (props.Remember)
            {
                passwordText.Text = props.Password;
            }
            textVpn.Text = props.VPN;
            checkStartVpn.Checked = props.StartVPN;
            checkUseVpnCreds.Checked = props.VPNCreds;
            textVpnUser.Text     = props.VPNUser;
            textVpnPassword.Text = props.VPNPwd;
            // The handler is attached after checkPassword.Checked has been loaded, so restoring
            // the stored value does not run it.
            checkPassword.CheckedChanged += new EventHandler(this.CheckPassword_CheckedChanged);
            if (props.VPNCreds)
            {
                // Setting this raises CheckAdvanced_CheckedChanged, which reveals the VPN
                // credential controls whenever stored VPN credentials are in use.
                checkAdvanced.Checked = true;
            }
        }


        public override void Close()
        {
            // Saves with forStoring true, so passwords are kept only when Remember is checked.
            ShareSidePanelPlugin.SaveLogonProps(CollectLogonProps(true));
        }

        
        /// <summary>
        /// Does the same marshalled label update as the Status setter, but with caller-supplied
        /// text.
        /// </summary>
        public void Display(string text)
        {
            BeginInvoke(new Action(() =>
            {
                labelStatus.Text = text;
                this.labelStatus.Update();
            }));
        }


        /// <summary>
        /// Trims the server, user and VPN fields but leaves the passwords as typed. With the
        /// default false, a logon gets both passwords whatever Remember says.
        /// </summary>
        private LogonProps CollectLogonProps(bool forStoring = false)
        {
            var props = new LogonProps
                {
                    Server   = serverUriText.Text.Trim(),
                    AutoLogin = checkAutoLogin.Checked,
                    User     = userNameText.Text.Trim(),
                    Remember = checkPassword.Checked,
                    Password = passwordText.Text,
                    VPN      = textVpn.Text.Trim(),
                    StartVPN = checkStartVpn.Checked,
                    VPNCreds = checkUseVpnCreds.Checked,
                    VPNUser  = textVpnUser.Text.Trim(),
                    VPNPwd   = textVpnPassword.Text,
                };
            // Example: with Remember unchecked, the saved properties carry null for both Password
            // and VPNPwd, while every other field is stored.
            if (forStoring && !props.Remember)
            {
                props.Password = null;
                props.VPNPwd   = null;
            }
            return props;
        }


        private void EnableLogin()
        {
            // Example: user "a" and server "b" with an empty password disable the button while it
            // shows login text, and enable it once it shows logout text, so logging off needs no
            // password.
            bool enable = (userNameText.Text?.Length ?? 0) > 0 &&
                          (serverUriText.Text?.Length ?? 0) > 0 &&
                          ((passwordText.Text?.Length ?? 0) > 0 ||
                           buttonLogin.Text == Resources.LogoutButton);
            buttonLogin.Enabled = enable;
        }


        private void PasswordText_TextChanged(object sender, EventArgs e)
        {
            EnableLogin();
            // The remember box needs a non-empty password, and auto-login needs the remember box
            // to be both enabled and checked. Changes to textVpnPassword also come here, but only
            // passwordText is tested.
            checkPassword.Enabled = !string.IsNullOrEmpty(passwordText.Text);
            checkAutoLogin.Enabled = checkPassword.Enabled && checkPassword.Checked;
        }


        private void UserNameText_TextChanged(object sender, EventArgs e)
        {
            EnableLogin();
        }


        private void ServerUriText_TextChanged(object sender, EventArgs e)
        {
            EnableLogin();
        }


        private void ButtonLogin_Click(object sender, EventArgs e)
        {
            // Clicks while either worker or a logoff is busy are ignored before the cursor
            // changes, so a double click starts only one operation.
            if (loginWorker.IsBusy || paneInitWorker.IsBusy || ShareSidePanelPlugin.LogOffBusy)
                return;
            Cursor = Cursors.WaitCursor;
            // Pumps pending messages so that the wait cursor is drawn before the synchronous
            // logoff below blocks the UI thread.
            Application.DoEvents();  // to get the cursor shown as wait
            // While a session object exists, a click never starts a logon. A session that is
            // already STOPPED or STOPPING only gets its cursor reset.
            if (ShareSidePanelPlugin.Session != null)
            {
                if (ShareSidePanelPlugin.Session.SessionStatus != SessionStatus.STOPPED 
                 && ShareSidePanelPlugin.Session.SessionStatus != SessionStatus.STOPPING)
                {
                    // The panel is taken down before LogOff. A LogOff failure is only logged, and
                    // the UI still shows the disconnected state.
                    ShareSidePanelPlugin.UninitializePanel();
                    try
                    {
                        ShareSidePanelPlugin.LogOff();
                    }
                    catch (Exception ex)
                    {
                        EnvironmentManager.Instance.Log(true, nameof(ButtonLogin_Click), Resources.ShutdownFailure + ex);
                    }
                    buttonLogin.Text = Resources.LoginButton;
                    labelStatus.Text = SessionStatus.DISCONNECTED.ToString();
                }
                Cursor = Cursors.Default;
                return;
            }
            var props = CollectLogonProps();
            Uri server = ShareSidePanelPlugin.ValidateUri(props.Server, false);
            if (server == null) {
                Cursor = Cursors.Default;
                return;
            }
            props.Server = server.AbsoluteUri;
            if (checkStartVpn.Checked) {
                // The VPN address is only checked here; props.VPN keeps the trimmed text as typed.
                Uri vpn = ShareSidePanelPlugin.ValidateUri(props.VPN, true);
                if (vpn == null) {
                    Cursor = Cursors.Default;
                    return;
                }
            }
            // The wait cursor stays until loginWorker's completion handler resets it.
            loginWorker.RunWorkerAsync(props);
        }


        private void CheckPassword_CheckedChanged(object sender, EventArgs e)
        {
            // Attached in Init rather than in InitializeComponent. It ties auto-login only to the
            // remember box's state.
            checkAutoLogin.Enabled = checkPassword.Checked;
        }


        private void CheckAdvanced_CheckedChanged(object sender, EventArgs e)
        {
            // The chained assignment gives all five VPN credential controls the same visibility as
            // checkAdvanced.
            labelVpnUser.Visible = labelVpnPassword.Visible =
                checkUseVpnCreds.Visible = textVpnPassword.Visible = textVpnUser.Visible
                = checkAdvanced.Checked;
        }

        /// <summary>
        /// Only the text is shown; the vpnStatus value is not used.
        /// </summary>
        private void OnVpnStatus(Selmenex.Vpn.Controller.VpnStatus vpnStatus, string text)
        {
            BeginInvoke(new Action(() =>
            {
                labelStatus.Text = text;
                this.labelStatus.Update();
            }));
        }


        private void OnVpnError(Selmenex.Vpn.Controller.VpnError vpnError, string text)
        {
            BeginInvoke(new Action(() =>
            {
                // During a logon, a "GeneralFailure" text is replaced by the vpnError enum name.
                // Every other error shows its text.
                if (text == "GeneralFailure" && ShareSidePanelPlugin.LogOnBusy)
                {
                    MessageBox.Show(this, vpnError.ToString(), Resources.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                MessageBox.Show(this, text, Resources.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }));
        }
        // The Visual Studio Desginer is not fully compatible with the Milestone ClientProvider
        // the UserControl of type OptionsDialogUserControl causes some issues so the generated Designer code 
        // is slightly modified so that they run on the ClientProvider
        #region Designer generated - MODIFIED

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
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serverLabel = new System.Windows.Forms.Label();
            this.serverUriText = new System.Windows.Forms.TextBox();
            this.userLabel = new System.Windows.Forms.Label();
            this.userNameText = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.passwordText = new System.Windows.Forms.TextBox();
            this.buttonLogin = new System.Windows.Forms.Button();
            this.checkPassword = new System.Windows.Forms.CheckBox();
            this.checkAutoLogin = new System.Windows.Forms.CheckBox();
            this.checkStartVpn = new System.Windows.Forms.CheckBox();
            this.labelLogin = new System.Windows.Forms.Label();
            this.textVpn = new System.Windows.Forms.TextBox();
            this.labelVPN = new System.Windows.Forms.Label();
            this.checkAdvanced = new System.Windows.Forms.CheckBox();
            this.labelStatus = new System.Windows.Forms.Label();
            this.checkUseVpnCreds = new System.Windows.Forms.CheckBox();
            this.textVpnUser = new System.Windows.Forms.TextBox();
            this.textVpnPassword = new System.Windows.Forms.TextBox();
            this.labelVpnUser = new System.Windows.Forms.Label();
            this.labelVpnPassword = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // serverLabel
            // 
            this.serverLabel.Location = new System.Drawing.Point(10, 64);
            this.serverLabel.Name = "serverLabel";
            this.serverLabel.Size = new System.Drawing.Size(89, 16);
            this.serverLabel.TabIndex = 0;
            this.serverLabel.Text = Selmenex.Milestone.Sharing.Properties.Resources.ServerLabel;
            this.serverLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // serverUriText
            // 
            this.serverUriText.Location = new System.Drawing.Point(102, 61);
            this.serverUriText.Name = "serverUriText";
            this.serverUriText.Size = new System.Drawing.Size(161, 22);
            this.serverUriText.TabIndex = 1;
            this.serverUriText.TextChanged += new System.EventHandler(this.ServerUriText_TextChanged);
            // 
            // userLabel
            // 
            this.userLabel.Location = new System.Drawing.Point(10, 99);
            this.userLabel.Name = "userLabel";
            this.userLabel.Size = new System.Drawing.Size(89, 16);
            this.userLabel.TabIndex = 3;
            this.userLabel.Text = Selmenex.Milestone.Sharing.Properties.Resources.UserLabel;
            this.userLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // userNameText
            // 
            this.userNameText.Location = new System.Drawing.Point(102, 96);
            this.userNameText.Name = "userNameText";
            this.userNameText.Size = new System.Drawing.Size(161, 22);
            this.userNameText.TabIndex = 4;
            this.userNameText.TextChanged += new System.EventHandler(this.UserNameText_TextChanged);
            // 
            // passwordLabel
            // 
            this.passwordLabel.Location = new System.Drawing.Point(10, 134);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(89, 16);
            this.passwordLabel.TabIndex = 5;
            this.passwordLabel.Text = Selmenex.Milestone.Sharing.Properties.Resources.PasswordLabel;
            this.passwordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // passwordText
            // 
            this.passwordText.Location = new System.Drawing.Point(102, 131);
            this.passwordText.Name = "passwordText";
            this.passwordText.PasswordChar = '*';
            this.passwordText.Size = new System.Drawing.Size(161, 22);
            this.passwordText.TabIndex = 6;
            this.passwordText.TextChanged += new System.EventHandler(this.PasswordText_TextChanged);
            // 
            // buttonLogin
            // 
            this.buttonLogin.Location = new System.Drawing.Point(24, 209);
            this.buttonLogin.Name = "buttonLogin";
            this.buttonLogin.Size = new System.Drawing.Size(75, 26);
            this.buttonLogin.TabIndex = 11;
            this.buttonLogin.Text = Selmenex.Milestone.Sharing.Properties.Resources.LoginButton;
            this.buttonLogin.UseVisualStyleBackColor = true;
            this.buttonLogin.Click += new System.EventHandler(this.ButtonLogin_Click);
            // 
            // checkPassword
            // 
            this.checkPassword.AutoSize = true;
            this.checkPassword.Enabled = false;
            this.checkPassword.Location = new System.Drawing.Point(269, 135);
            this.checkPassword.Name = "checkPassword";
            this.checkPassword.Size = new System.Drawing.Size(158, 20);
            this.checkPassword.TabIndex = 7;
            this.checkPassword.Text = Selmenex.Milestone.Sharing.Properties.Resources.checkPassword;
            this.checkPassword.UseVisualStyleBackColor = true;
            // 
            // checkAutoLogin
            // 
            this.checkAutoLogin.AutoSize = true;
            this.checkAutoLogin.Enabled = false;
            this.checkAutoLogin.Location = new System.Drawing.Point(269, 63);
            this.checkAutoLogin.Name = "checkAutoLogin";
            this.checkAutoLogin.Size = new System.Drawing.Size(130, 20);
            this.checkAutoLogin.TabIndex = 2;
            this.checkAutoLogin.Text = Selmenex.Milestone.Sharing.Properties.Resources.checkAutoLogin;
            this.checkAutoLogin.UseVisualStyleBackColor = true;
            // 
            // checkStartVpn
            // 
            this.checkStartVpn.AutoSize = true;
            this.checkStartVpn.Location = new System.Drawing.Point(269, 167);
            this.checkStartVpn.Name = "checkStartVpn";
            this.checkStartVpn.Size = new System.Drawing.Size(148, 20);
            this.checkStartVpn.TabIndex = 10;
            this.checkStartVpn.Text = Selmenex.Milestone.Sharing.Properties.Resources.checkStartVpn;
            this.checkStartVpn.UseVisualStyleBackColor = true;
            // 
            // labelLogin
            // 
            this.labelLogin.AutoSize = true;
            this.labelLogin.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelLogin.Location = new System.Drawing.Point(16, 14);
            this.labelLogin.Name = "labelLogin";
            this.labelLogin.Size = new System.Drawing.Size(198, 22);
            this.labelLogin.TabIndex = 10;
            this.labelLogin.Text = Selmenex.Milestone.Sharing.Properties.Resources.PluginName;
            // 
            // textVpn
            // 
            this.textVpn.Location = new System.Drawing.Point(102, 166);
            this.textVpn.Name = "textVpn";
            this.textVpn.Size = new System.Drawing.Size(161, 22);
            this.textVpn.TabIndex = 9;
            // 
            // labelVPN
            // 
            this.labelVPN.Location = new System.Drawing.Point(10, 168);
            this.labelVPN.Name = "labelVPN";
            this.labelVPN.Size = new System.Drawing.Size(89, 16);
            this.labelVPN.TabIndex = 8;
            this.labelVPN.Text = Selmenex.Milestone.Sharing.Properties.Resources.labelVPN;
            this.labelVPN.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // checkAdvanced
            // 
            this.checkAdvanced.AutoSize = true;
            this.checkAdvanced.Location = new System.Drawing.Point(269, 213);
            this.checkAdvanced.Name = "checkAdvanced";
            this.checkAdvanced.Size = new System.Drawing.Size(132, 20);
            this.checkAdvanced.TabIndex = 13;
            this.checkAdvanced.Text = Selmenex.Milestone.Sharing.Properties.Resources.checkAdvanced;
            this.checkAdvanced.UseVisualStyleBackColor = true;
            this.checkAdvanced.CheckedChanged += new System.EventHandler(this.CheckAdvanced_CheckedChanged);
            // 
            // labelStatus
            // 
            this.labelStatus.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelStatus.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStatus.Location = new System.Drawing.Point(114, 209);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(137, 26);
            this.labelStatus.TabIndex = 12;
            this.labelStatus.Text = Selmenex.Milestone.Sharing.Properties.Resources.labelStatus;
            this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // checkUseVpnCreds
            // 
            this.checkUseVpnCreds.AutoSize = true;
            this.checkUseVpnCreds.Location = new System.Drawing.Point(24, 252);
            this.checkUseVpnCreds.Name = "checkUseVpnCreds";
            this.checkUseVpnCreds.Size = new System.Drawing.Size(150, 20);
            this.checkUseVpnCreds.TabIndex = 14;
            this.checkUseVpnCreds.Text = Selmenex.Milestone.Sharing.Properties.Resources.checkUseVpnCreds;
            this.checkUseVpnCreds.UseVisualStyleBackColor = true;
            this.checkUseVpnCreds.Visible = false;
            // 
            // textVpnUser
            // 
            this.textVpnUser.Location = new System.Drawing.Point(102, 283);
            this.textVpnUser.Name = "textVpnUser";
            this.textVpnUser.Size = new System.Drawing.Size(161, 22);
            this.textVpnUser.TabIndex = 16;
            this.textVpnUser.Visible = false;
            // 
            // textVpnPassword
            // 
            this.textVpnPassword.Location = new System.Drawing.Point(102, 321);
            this.textVpnPassword.Name = "textVpnPassword";
            this.textVpnPassword.PasswordChar = '*';
            this.textVpnPassword.Size = new System.Drawing.Size(161, 22);
            this.textVpnPassword.TabIndex = 18;
            this.textVpnPassword.Visible = false;
            this.textVpnPassword.TextChanged += new System.EventHandler(this.PasswordText_TextChanged);
            // 
            // labelVpnUser
            // 
            this.labelVpnUser.Location = new System.Drawing.Point(10, 285);
            this.labelVpnUser.Name = "labelVpnUser";
            this.labelVpnUser.Size = new System.Drawing.Size(89, 16);
            this.labelVpnUser.TabIndex = 15;
            this.labelVpnUser.Text = Selmenex.Milestone.Sharing.Properties.Resources.UserLabel;
            this.labelVpnUser.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.labelVpnUser.Visible = false;
            // 
            // labelVpnPassword
            // 
            this.labelVpnPassword.Location = new System.Drawing.Point(10, 323);
            this.labelVpnPassword.Name = "labelVpnPassword";
            this.labelVpnPassword.Size = new System.Drawing.Size(89, 16);
            this.labelVpnPassword.TabIndex = 17;
            this.labelVpnPassword.Text = Selmenex.Milestone.Sharing.Properties.Resources.PasswordLabel;
            this.labelVpnPassword.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.labelVpnPassword.Visible = false;
            // 
            // ShareOptionsDialogUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.checkUseVpnCreds);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.labelVPN);
            this.Controls.Add(this.textVpnUser);
            this.Controls.Add(this.textVpn);
            this.Controls.Add(this.labelLogin);
            this.Controls.Add(this.checkAdvanced);
            this.Controls.Add(this.checkStartVpn);
            this.Controls.Add(this.checkAutoLogin);
            this.Controls.Add(this.checkPassword);
            this.Controls.Add(this.buttonLogin);
            this.Controls.Add(this.textVpnPassword);
            this.Controls.Add(this.passwordText);
            this.Controls.Add(this.labelVpnPassword);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.userNameText);
            this.Controls.Add(this.labelVpnUser);
            this.Controls.Add(this.userLabel);
            this.Controls.Add(this.serverUriText);
            this.Controls.Add(this.serverLabel);
            this.Font = new System.Drawing.Font("Arial", 9.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "ShareOptionsDialogUserControl";
            this.Size = new System.Drawing.Size(431, 362);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components;

        private Label serverLabel;
        private TextBox serverUriText;
        private Label userLabel;
        private TextBox userNameText;
        private Label passwordLabel;
        private TextBox passwordText;
        private Button buttonLogin;
        private CheckBox checkPassword;
        private CheckBox checkAutoLogin;
        private CheckBox checkStartVpn;
        private Label labelLogin;
        private TextBox textVpn;
        private Label  labelVPN;
        private CheckBox checkAdvanced;
        /// <summary>
        /// Shared target of every status writer: the worker completion handlers, the Status setter,
        /// Display and the VPN callbacks.
        /// </summary>
        private Label  labelStatus;
        private CheckBox checkUseVpnCreds;
        private TextBox textVpnUser;
        private TextBox textVpnPassword;
        private Label labelVpnUser;
        private Label labelVpnPassword;
        #endregion
    }
}
