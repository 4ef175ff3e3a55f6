/*
 * Fills a Smart Client side panel with camera tiles, each tied to a managed talkgroup whose name
 * matches a configured share, and mutes every other talkgroup the session reports. Init and Close
 * register and release two message receivers: one highlights the tile of the selected camera, and
 * the other forgets refresh warnings the user has dismissed. ConditionalRefresh rebuilds the tiles
 * through RefreshTiles unless someone is talking. In that case it posts a closable warning, which
 * the next rebuild withdraws. TrackTalker, TrackTalkerEnd and a two-second timer follow the one
 * tile whose push-to-talk button holds mouse capture, stopping transmission and muting the SIP
 * call when that capture is lost.
 */
using Selmenex.Commons;
using Selmenex.Commons.Data;
using Selmenex.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace Selmenex.Milestone.Sharing.Client
{
    public partial class ShareSidePanelUserControl : SidePanelUserControl
    {
        /// <summary>
        /// Tokens returned by RegisterReceiver, kept so Close can unregister exactly these
        /// receivers.
        /// </summary>
        private object selItemChanged;
        private object messageClosed;
        /// <summary>
        /// Shares read from configuration and ordered by CellPosition; rebuilt by PanelSetup and
        /// nulled on teardown or refresh.
        /// </summary>
        private List<ShareItem> cameraShares;
        /// <summary>
        /// Holds one entry per talkgroup instance obtained, including muted ones whose Tile is
        /// null.
        /// </summary>
        private List<MilestoneTalkgroup> talkGroups = new List<MilestoneTalkgroup>();
        /// <summary>
        /// Warnings posted by ConditionalRefresh while someone was talking; each is withdrawn by
        /// RefreshTiles or dropped when the user closes it.
        /// </summary>
        private List<SmartClientMessageData> refreshMessages = new List<SmartClientMessageData>();
        private volatile CameraTile talkTile; // it gets set on the PTT thread...but is manipulated/checked on the Milestone thread
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread; with 2000 ms a lost capture is
        /// noticed within about two seconds.
        /// </summary>
        private System.Windows.Forms.Timer talkTimer;

        /// <summary>
        /// ShareSidePanelUserControl [Client]
        /// </summary>
        public ShareSidePanelUserControl()
        {
            InitializeComponent();

            // Created stopped; only TrackTalker starts it.
            talkTimer = new System.Windows.Forms.Timer();
            talkTimer.Interval = 2000;
            talkTimer.Tick += TalkTimer_Tick;
        }

        /// <summary>
        /// Init
        /// </summary>
        public override void Init()
        {
            // Both receivers stay active until Close unregisters them with the returned tokens.
            selItemChanged = EnvironmentManager.Instance.RegisterReceiver(
                ItemChangedHandler,
                new MessageIdFilter("SmartClient.SelectedCameraChangedIndication")
            );
            messageClosed = EnvironmentManager.Instance.RegisterReceiver(
                MessageClosedHandler,
                new MessageIdFilter("SmartClient.SmartClientMessageRemovedIndication")
            );
        }

        /// <summary>
        /// ShareSidePanelUserControl Close
        /// </summary>
        public override void Close()
        {
            EnvironmentManager.Instance.UnRegisterReceiver(selItemChanged);
            EnvironmentManager.Instance.UnRegisterReceiver(messageClosed);
        }

        /// <summary>
        /// Conditional Refresh
        /// </summary>
        /// <param name="incident"></param>
        /// <param name="added"></param>
        public void ConditionalRefresh(Incident incident, bool added)
        {
            if (incident == null)
                throw new ArgumentNullException(nameof(incident));

            // A removed incident forces a refresh only if its talkgroup has a tile; a muted-only
            // talkgroup has nothing on screen. Ids are compared ignoring case.
            if (!added)
            {
                var dat = talkGroups.FirstOrDefault(m => string.Equals(m.Talkgroup?.Id, incident.IncidentNetId, StringComparison.OrdinalIgnoreCase));
                if (dat?.Tile == null)
                    return;
            }

            // While any talkgroup, tiled or muted, reports Talking, the rebuild is deferred and a
            // warning is shown instead.
            if (talkGroups.Any(t => t.Talking))
            {
                var data = new SmartClientMessageData();
                data.IsClosable = true;
                // A fresh object gives each warning its own identity; MessageClosedHandler and
                // RefreshTiles rely on it by reference.
                data.MessageId = new object();
                data.MessageType = SmartClientMessageDataType.Warning;
                data.Message = Properties.Resources.NeedRefresh;
                refreshMessages.Add(data);

                var message = new VideoOS.Platform.Messaging.Message("SmartClient.SmartClientMessageCommand", data);
                EnvironmentManager.Instance.SendMessage(message);
            }
            else
                BeginInvoke(new Action(() => RefreshTiles()));
        }

        /// <summary>
        /// PanelSetup
        /// </summary>
        /// <returns>true upon success</returns>
        internal bool PanelSetup()
        {
            // Scan config 
            this.cameraShares = VideoOS.Platform.Configuration.Instance.GetItemConfigurations(ShareDefinition.SharePluginId,
                null, ShareDefinition.ShareKind).Select(i => new ShareItem(i)).OrderBy(s => s.CellPosition).ToList();

            // Hook up Talkgroups
            var m = ShareSidePanelPlugin.Session.IncidentManager;
            var incidents = m.getAllIncidents();
            // With a null or empty incident list no tiles are built and nothing is muted; the
            // method still returns true.
            if (incidents?.Count > 0)
            {
                foreach (var item in cameraShares)
                {
                    // The first incident whose name matches the share's talkgroup, ignoring case
                    // under the current culture, is used.
                    var incident = incidents.FirstOrDefault(i => i.IncidentNetName.Equals(item.Talkgroup, StringComparison.CurrentCultureIgnoreCase));
                    // Only TALKGROUP_MANAGED incidents get a tile; others stay in the list and are
                    // muted by the second loop.
                    if (incident != null && incident.Type == Incident.EType.TALKGROUP_MANAGED)
                    {
                        // associate talkgroup with a tile
                        var tile = new CameraTile(item.BaseItem);
                        var mstg = new MilestoneTalkgroup(tile);
                        mstg.LastTalker += Mstg_LastTalker; // to all each tile do the last talker logic
                        // If no instance comes back, no tile is added, but the incident is still
                        // removed below, so it is neither shown nor muted.
                        var found = m.getIncidentInstance(incident, mstg);
                        if (found != null)
                        {
                            talkGroups.Add(mstg);
                            mstg.Talkgroup = found;
                            try
                            {
                                // Share talkgroups are unmuted in both directions; a failure is
                                // logged and the tile is still added.
                                found.muteIcomAudio(false);
                                found.muteTxAudio(false);
                            }
                            catch (Exception e)
                            {
                                EnvironmentManager.Instance.Log("ShareSidePanelUserControl", true, "unmute talkgroup", e.ToString());
                            }
                            // Invoke runs the add on the panel's UI thread and waits for it.
                            mainPanel.Invoke((Action)(() => { mainPanel.Controls.Add(tile); }));
                        }
                        // Removing matched incidents leaves only the unmatched ones for the muting
                        // loop.
                        incidents.Remove(incident);
                    }
                }
                // while user might not have Share Plugin available; mute for all
                foreach (var incident in incidents)
                {
                    // Kept in talkGroups with no tile so ConditionalRefresh still sees them.
                    var mstg = new MilestoneTalkgroup(null);
                    var found = m.getIncidentInstance(incident, mstg);
                    if (found != null)
                    {
                        mstg.Talkgroup = found;
                        talkGroups.Add(mstg);
                        try
                        {
                            found.muteIcomAudio(true);
                            found.muteTxAudio(true);
                        }
                        catch (Exception e)
                        {
                            EnvironmentManager.Instance.Log("ShareSidePanelUserControl", true, "mute talkgroup", e.ToString());
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// PanelTeardown
        /// </summary>
        internal void PanelTeardown()
        {
            this.cameraShares = null;
            this.talkGroups.Clear();
            // Invoke performs the clear on the panel's UI thread.
            mainPanel.Invoke((Action)(() => { mainPanel.Controls.Clear(); }));
        }

        /// <summary>
        /// RefreshTiles
        /// </summary>
        internal void RefreshTiles()
        {
            // With no session nothing is rebuilt, and pending warnings stay posted.
            if (ShareSidePanelPlugin.Session != null)
            { 
                cameraShares = null;
                talkGroups.Clear();
                // The old tiles are disposed, which also takes them out of the panel.
                foreach (CameraTile tile in mainPanel.Controls.OfType<CameraTile>().ToArray()) tile.Dispose();
                mainPanel.Controls.Clear();

                PanelSetup();

                foreach (var data in refreshMessages)
                {
                    // Each warning is resent under its own MessageId; the list is then emptied so
                    // later deferrals start fresh.
                    data.Message = string.Empty; // Empty to remove

                    var message = new VideoOS.Platform.Messaging.Message("SmartClient.SmartClientMessageCommand", data);
                    EnvironmentManager.Instance.SendMessage(message);
                }
                refreshMessages.Clear();
            }
        }

        /// <summary>
        /// TrackTalker
        /// </summary>
        /// <param name="tile">the new tile that has capture</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303", Justification = "used for logging")]
        internal void TrackTalker(CameraTile tile)
        {
            if (tile == null)
                throw new ArgumentNullException(nameof(tile));

            // Stopping before starting restarts the two-second interval from this press.
            talkTimer.Stop();
            // A tile still tracked here never reported its release; its transmission is stopped so
            // that only the new tile stays tracked.
            if (talkTile != null)
            {
                talkTile.Manager.StopTransmit();
                EnvironmentManager.Instance.Log(true, nameof(ShareSidePanelUserControl),
                    $"!Started talking on tile {tile.labelCamera.Text} w/o getting a mouse up (stop talking) event for tile {talkTile.labelCamera.Text}.");
            }
            talkTile = tile;
            talkTimer.Start();
        }

        /// <summary>
        /// TrackTalkerEnd
        /// </summary>
        /// <param name="tile">the tile that no longer has capture</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303", Justification = "used for logging")]
        internal void TrackTalkerEnd(CameraTile tile)
        {
            if (tile == null)
                throw new ArgumentNullException(nameof(tile));

            talkTimer.Stop();
            // If nothing was tracked, the event is only logged. If another tile was tracked, that
            // tile stops transmitting. If this same tile was tracked, tracking just ends. All
            // three clear the tracked tile.
            if (talkTile == null)
            {
                EnvironmentManager.Instance.Log(true, nameof(ShareSidePanelUserControl),
                    $"!Received 'stop talking' for tile {tile.labelCamera.Text}, but it wasn't being tracked.");
            }
            else if (talkTile != tile)
            {
                talkTile.Manager.StopTransmit();
                EnvironmentManager.Instance.Log(true, nameof(ShareSidePanelUserControl),
                    $"!Received 'stop talking' for tile {tile.labelCamera.Text} but a different tile ({talkTile.labelCamera.Text}) was being tracked.");
            }
            talkTile = null;
        }

        /// <summary>
        /// TalkTimer_Tick
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303", Justification = "used for logging")]
        private void TalkTimer_Tick(object sender, EventArgs e)
        {
            // The timer only keeps ticking while the tracked tile's PTT button holds capture;
            // either failure stops it and mutes the SIP call.
            if (talkTile == null)
            {
                talkTimer.Stop();
                EnvironmentManager.Instance.Log(true, nameof(ShareSidePanelUserControl), "Timer has detected a NULL Talk Tile.");
                ShareSidePanelPlugin.Instance.SipMuteCall(true); // just in case
            }
            else if (!talkTile.buttonPTT.Capture)
            {
                talkTimer.Stop();
                EnvironmentManager.Instance.Log(true, nameof(ShareSidePanelUserControl), $"Timer has detected that talking tile '{talkTile.labelCamera.Text}' has lost the capture.");
                talkTile.Manager.StopTransmit();
                ShareSidePanelPlugin.Instance.SipMuteCall(true);
                talkTile = null;
            }
        }

        /// <summary>
        /// Mstg_LastTalker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Mstg_LastTalker(object sender, LastTalkerEventArgs e)
        {
            var tile = e.Tile;
            // The panel holds only CameraTile controls, so the cast in the loop holds; every tile
            // except the reporting one is told it is no longer last.
            foreach (CameraTile t in mainPanel.Controls)
            {
                if (t != tile)
                    t.NoLongerLast();
            }
        }

        /// <summary>
        /// ItemChangedHandler
        /// </summary>
        private object ItemChangedHandler(VideoOS.Platform.Messaging.Message message, FQID destination, FQID sender)
        {
            // Every tile holding the selected camera is activated and scrolled into view, and the
            // rest are deactivated. A null or non-camera selection deactivates all of them.
            if (message.RelatedFQID != null && Kind.Camera == message.RelatedFQID.Kind)
            {
                foreach (CameraTile t in mainPanel.Controls)
                {
                    if (t.HasCamera(message.RelatedFQID))
                    {
                        mainPanel.ScrollControlIntoView(t);
                        t.SetActive(true);
                    }
                    else
                        t.SetActive(false);
                }
            }
            else
            {
                foreach (CameraTile t in mainPanel.Controls)
                    t.SetActive(false);
            }
            return null;
        }

        /// <summary>
        /// MessageClosedHandler
        /// </summary>
        private object MessageClosedHandler(VideoOS.Platform.Messaging.Message message, FQID sender, FQID related)
        {
            foreach (var m in refreshMessages)
            {
                // Matched by reference on the MessageId object; the loop breaks right after Remove
                // because the list cannot be enumerated once changed.
                if (m.MessageId == message.Data)
                {
                    refreshMessages.Remove(m);
                    break;
                }
            }
            return null;
        }

        /// <summary>
        /// Button Rollup Click
        /// </summary>
        private void ButtonRollup_Click(object sender, EventArgs e)
        {
            // The control is hidden while every tile resizes and shown again afterwards.
            Visible = false;
            // A caption of Expand means the tiles grow; the caption then flips to Collapse, and
            // the reverse.
            var expand = buttonRollup.Text == Properties.Resources.Expand;
            foreach (CameraTile t in mainPanel.Controls)
                t.SetSize(expand);
            buttonRollup.Text = expand ? Properties.Resources.Collapse : Properties.Resources.Expand;
            Visible = true;
        }

        /// <summary>
        /// Button Refresh Click
        /// </summary>
        private void ButtonRefresh_Click(object sender, EventArgs e)
        {
            RefreshTiles();
        }

        /// <summary>
        /// Wait until initialized to create tiles
        /// </summary>
        private void ShareSidePanelUserControl_Load(object sender, EventArgs e)
        {
            // Tiles are built on load only when the session is already connected; otherwise the
            // panel stays empty until a refresh.
            if (ShareSidePanelPlugin.Session != null && ShareSidePanelPlugin.Session.SessionStatus == SessionStatus.CONNECTED)
            {
                PanelSetup();
            }
        }
    }
}
