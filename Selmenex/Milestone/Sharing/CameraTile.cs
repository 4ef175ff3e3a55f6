/*
 * One tile per shared camera in the side panel: it shows the camera and talkgroup names,
 * highlights the selected tile, blinks the talkgroup name while audio arrives, and drives talking
 * through the talk button. A click or double-click selects the tile on the UI thread.
 * SelectCameraView then runs on a thread pool thread and searches the Smart Client configuration
 * for a view that already shows this camera. It either selects that view or, on a double-click,
 * builds a temporary view and opens it in a floating window. Work that touches controls or sends
 * client messages from those threads goes through Invoke, and ReceivingAudio does nothing until
 * the Load handler has set loaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Selmenex.Milestone.Sharing.Client;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using Message = VideoOS.Platform.Messaging.Message;

namespace Selmenex.Milestone.Sharing {
    public partial class CameraTile : UserControl {

        /// <summary>
        /// Shared by every tile so that each temporary group, view group and view made in
        /// SelectCameraView gets a distinct numbered name, e.g. Temporary3, DynamicViewGroup3 and
        /// DynamicView3.
        /// </summary>
        private static int viewCounter = 0;

        #region private fields

        /// <summary>
        /// Cached ancestor panel, filled lazily by ParentUC; it stays null until a lookup succeeds.
        /// </summary>
        private ShareSidePanelUserControl           parentUc = null;
        /// <summary>
        /// Wraps the share item given to the constructor and supplies this tile's camera id, camera
        /// label and talkgroup name.
        /// </summary>
        private ShareItem                           pttVideo;
        /// <summary>
        /// Colour of the talkgroup name while audio is received; lastTalkColor marks the tile that
        /// received audio most recently until NoLongerLast resets it.
        /// </summary>
        private Color                               talkingColor = Color.LawnGreen;
        private Color                               lastTalkColor = Color.Yellow;
        /// <summary>
        /// Tracks the highlighted state so that SetActive repaints and reports a change only on a
        /// real transition.
        /// </summary>
        private bool                                active;
        /// <summary>
        /// Set at the end of the Load handler; ReceivingAudio ignores every call made before then.
        /// </summary>
        private bool                                loaded;
        /// <summary>
        /// Blink timer, created anew each time received audio starts.
        /// </summary>
        private System.Windows.Forms.Timer          blinker;

        #endregion

        #region Constructors


        public CameraTile(Item share)
        {
            InitializeComponent();
            pttVideo = new ShareItem(share);
            active = false;

            // This is a cute way to get *EVERY* control inside a panel to get mouse down events as well,
            // since this control blocks all child control events...  
            labelCamera.MouseDown += Component_MouseDown;
            panelGrid.MouseDown += Component_MouseDown;
            labelTalkgroup.MouseDown += Component_MouseDown;
            labelTalkgroupTitle.MouseDown += Component_MouseDown;
            panel1.MouseDown += Component_MouseDown;

            // Press and release on the talk button start and stop transmission, so they get their
            // own handlers instead of the selection handler.
            buttonPTT.MouseDown += ButtonPTT_MouseDown;
            buttonPTT.MouseUp += ButtonPTT_MouseUp;

            // A double-click selects the tile and, when no existing view shows the camera, opens a
            // floating view of it.
            labelCamera.DoubleClick += Component_DoubleClick;
            labelTalkgroupTitle.DoubleClick += Component_DoubleClick;
            labelTalkgroup.DoubleClick += Component_DoubleClick;
            panelGrid.DoubleClick += Component_DoubleClick;
            buttonShare.DoubleClick += Component_DoubleClick;
            buttonPTT.DoubleClick += Component_DoubleClick;


        }

        #endregion

        #region Properties

        /// <summary>
        /// Must be assigned before the talk button is used, because both talk handlers call it
        /// without a null check.
        /// </summary>
        internal MilestoneTalkgroup Manager { get; set; }

        [SuppressMessage("Microsoft.Performance", "CA1811", Justification = "Want it anyway.")]
        internal string TalkgroupName { get { return pttVideo.Talkgroup; } }

        #endregion

        #region Private Properties


        /// <summary>
        /// Walks up the Parent chain to the first ShareSidePanelUserControl and caches it. If none
        /// is found the result is null, and the walk repeats on the next read.
        /// </summary>
        private ShareSidePanelUserControl ParentUC
        {
            get
            {
                if (this.parentUc == null)
                {
                    var c = this.Parent;
                    while (c != null)
                    {
                        if (c as ShareSidePanelUserControl != null)
                            parentUc = c as ShareSidePanelUserControl;

                        if (parentUc != null)
                            break;

                        c = c.Parent;
                    }
                }

                return parentUc;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Grow or shrink a tile, used for default tile
        /// </summary>
        /// <param name="grow"></param>
        public void SetSize ( Boolean grow ) {
            // Measures how far the talk button moves when the optional rows are added or removed,
            // then resizes the grid and the tile by that amount. For example, if its bottom rises
            // from 145 to 80, both heights shrink by 65.
            var lowestButton = buttonPTT.Bottom;
            var startGrid = panelGrid.Height;
            var startTile = Height;

            if ( grow ) {
                // Re-adding each control at its own cell restores the designer's row order: title
                // in row 1, mute box in row 3, share button in row 4.
                panelGrid.Controls.Add(labelTalkgroupTitle, 0, 1);
                labelTalkgroupTitle.Visible = true;
                labelTalkgroupTitle.ForeColor = ClientControl.Instance.Theme.TextColor;

                panelGrid.Controls.Add(checkMute, 0, 3);
                checkMute.Visible = true;
                checkMute.Enabled = true;
                checkMute.ForeColor = ClientControl.Instance.Theme.TextColor;

                panelGrid.Controls.Add(buttonShare, 0, 4);
                buttonShare.Visible = true;
                buttonShare.Enabled = true;
            }
            else {
                // Removing the controls lets their default auto-sized rows collapse, which moves
                // the talk button up.
                labelTalkgroupTitle.Visible = false;
                panelGrid.Controls.Remove(labelTalkgroupTitle);

                checkMute.Visible = false;
                checkMute.Enabled = false;
                panelGrid.Controls.Remove(checkMute);

                buttonShare.Visible = false;
                buttonShare.Enabled = false;
                panelGrid.Controls.Remove(buttonShare);
            }

            // Negative when shrinking and positive when growing.
            var buttonMove = buttonPTT.Bottom - lowestButton;
            panelGrid.Height = startGrid + buttonMove;
            Height = startTile + buttonMove;
        }

        /// <summary>
        /// This tile is selected
        /// </summary>
        internal void SelectTile()
        {
            // Requires the parent to be a FlowLayoutPanel that holds only CameraTile controls,
            // since both the loop and the scroll call cast to those types. The loop activates this
            // tile and deactivates every sibling.
            var parent = Parent;
            if (parent != null)
            {
                foreach (CameraTile tile in Parent.Controls)
                {
                    tile.SetActive(tile== this);
                }

                ( (FlowLayoutPanel)Parent ).ScrollControlIntoView(this);
            }
        }

        /// <summary>
        /// Someone else is talking, show this and track it.
        /// </summary>
        /// <param name="talking"></param>
        internal void ReceivingAudio ( Boolean talking ) {
            System.Diagnostics.Trace.WriteLine("Received Audio flag "+talking);

            // Called with true when audio starts and false when it stops. Each branch runs its
            // control changes through Invoke on the UI thread, which blocks the caller until they
            // finish.
            if ( loaded ) {
                if ( talking ) {

                    Invoke(new Action(()=>
                    {
                        // The first tick comes after 1000 ms. Blinker_Tick then alternates 750 ms
                        // shown and 250 ms hidden. A blinker from an earlier signal is stopped first.
                        blinker?.Dispose();
                        blinker = new System.Windows.Forms.Timer();
                        blinker.Interval = 1000;
                        blinker.Tick += Blinker_Tick;
                        // Uses the same tag value the designer sets on the coloured buttons;
                        // NoLongerLast clears it again.
                        labelTalkgroup.Tag = "DoNotThemeMe";
                        labelTalkgroup.ForeColor = talkingColor;
                        blinker.Start();
                      }
                    ));

                    //Request to open the camera that we are receiving audio from
                    Invoke(new Action(() => this.Component_DoubleClick("audio", EventArgs.Empty)));
                }
                else {
                    Invoke(new Action(() =>
                    {
                        // Stops the blinker started by the talking branch. The name is left in
                        // lastTalkColor, so this tile stays marked as the last one heard until
                        // NoLongerLast runs.
                        blinker.Tick -= Blinker_Tick;
                        blinker.Stop();
                        blinker.Dispose();
                        labelTalkgroup.ForeColor = lastTalkColor;
                    }));
                }


            }
        }

        /// <summary>
        /// Set this tile to Active/InActive state - returning TRUE if it changed
        /// </summary>
        /// <param name="on"></param>
        /// <returns></returns>
        internal Boolean SetActive ( Boolean on ) {
            // Returns true only when the state flips; a repeated call with the same value changes
            // nothing and returns false. An active tile swaps the theme's text and background
            // colours on the camera label.
            if ( on ) {
                if ( !active ) {
                    active = true;
                    labelCamera.Tag = "DoNotThemeMe";
                    labelCamera.ForeColor = ClientControl.Instance.Theme.BackgroundColor;
                    labelCamera.BackColor = ClientControl.Instance.Theme.TextColor;
                    System.Diagnostics.Trace.WriteLine(string.Format("Tile {0} Activated",labelCamera));
                    return true;
                }
            } else if ( active ) {
                active = false;
                labelCamera.Tag = null;
                labelCamera.ForeColor = ClientControl.Instance.Theme.TextColor;
                labelCamera.BackColor = Color.Transparent;
                System.Diagnostics.Trace.WriteLine(string.Format("Tile {0} Deactivated", labelCamera));
                return true;
            }

            return false;
        }

        /// <summary>
        /// See if this tile shows the given camera
        /// </summary>
        /// <param name="relatedFQID"></param>
        /// <returns></returns>
        internal bool HasCamera(FQID relatedFQID)
        {
            // Object id and kind must both match. A null FQID makes both lifted comparisons false,
            // so the result is false.
            if (this.pttVideo.CameraId.ObjectId == relatedFQID?.ObjectId
                && this.pttVideo.CameraId.Kind == relatedFQID?.Kind)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Compares only the object id; this is the overload used when scanning the properties of
        /// view items.
        /// </summary>
        internal bool HasCamera(Guid cameraId)
        {
            if (this.pttVideo.CameraId.ObjectId == cameraId)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Clears the last-speaker marker by restoring the theme text colour and dropping the tag
        /// set when audio started. It goes through Invoke, so it can be called off the UI thread.
        /// </summary>
        internal void NoLongerLast() {
            Invoke(new Action(() => {
                labelTalkgroup.Tag = null;
                labelTalkgroup.ForeColor = ClientControl.Instance.Theme.TextColor;
            }));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Selection happens synchronously on the UI thread. The configuration search runs on the
        /// thread pool so the click returns at once, and SelectCameraView marshals back with
        /// Invoke.
        /// </summary>
        private void Component_MouseDown(object sender, MouseEventArgs e)
        {
            SelectTile();
            Task.Run(()=>
            {
                this.SelectCameraView();
            });
        }

        /// <summary>
        /// Same as a click but passes openIt, so a temporary floating view is created when no
        /// existing view shows the camera.
        /// </summary>
        private void Component_DoubleClick(object sender, EventArgs e)
        {
            SelectTile();
            Task.Run(() =>
            {
                this.SelectCameraView(true);
            });
        }

        /// <summary>
        /// If there is camera view for the options related to this camera, show it.
        /// </summary>
        private void SelectCameraView(bool openIt = false)
        {
            // Keeps only the first window that has a view containing the camera. Later windows are
            // only counted, so that numWindows tells whether a SelectWindow command is needed.
            int selectCameraIndex = -1;
            //Find the list of windows
            int numWindows = 0;
            Item firstWindow = null;
            Item cameraView = null;
            foreach (Item window in Configuration.Instance.GetItems())
            {
                if (window.FQID.Kind == Kind.Window)
                {
                    numWindows++;
                    // Once firstWindow is set, no further window's views are searched.
                    if (firstWindow == null && window.HasChildren != VideoOS.Platform.HasChildren.No)
                    {
                        //For this window, look at the views
                        foreach (Item view in window.GetChildren())
                        {
                            if (view.FQID.Kind == Kind.View)
                            {
                                if (FindCameraViewItem(view, out selectCameraIndex))
                                {
                                    cameraView = view;
                                    break;
                                }
                            }
                        }
                        // FindCameraViewItem resets the index to -1 on each call, so it is above
                        // -1 here only when the break above fired.
                        if (selectCameraIndex > -1)
                        {
                            firstWindow = window;
                        }
                    }
                }
            }

            if (cameraView != null)
            {
                // With more than one window, a SelectWindow command for the found window and view
                // is sent before the item inside it is selected.
                if (numWindows > 1)
                {
                    MultiWindowCommandData multiData = new MultiWindowCommandData();
                    multiData.Window = firstWindow?.FQID;
                    multiData.View = cameraView.FQID;
                    multiData.X = 200;
                    multiData.Y = 200;
                    multiData.Height = 400;
                    multiData.Width = 400;
                    multiData.MultiWindowCommand = "SelectWindow";
                    multiData.PlaybackSupportedInFloatingWindow = true;
                    this.Invoke(new Action(() => EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.MultiWindowCommand, multiData))));
                }

                // Selects the camera's position within the found view by its index.
                this.Invoke(new Action(() => SelectCameraViewItem(selectCameraIndex)));
                return;
            }
            else
            {
                // When no view matches, a plain click does nothing more.
                if (openIt)
                {
                    // Incremented before naming, so the numbering starts at 1.
                    viewCounter++;

                    //We'll need to make a temporary view and create a floating window for it.  The user could flip through the windows/tabs and cameras and still have a focused, single window.
                    ConfigItem tempGroupItem = (ConfigItem)ClientControl.Instance.CreateTemporaryGroupItem("Temporary" + viewCounter);
                    ConfigItem viewGroupItem = tempGroupItem.AddChild("DynamicViewGroup" + viewCounter, Kind.View, FolderType.UserDefined);
                    // A single 500 by 500 rectangle gives the view one pane, index 0, where the
                    // camera view item is inserted with this camera's id.
                    Rectangle[] layout = new Rectangle[] { new Rectangle(0, 0, 500, 500) };
                    string viewItemName = "DynamicView" + viewCounter;
                    ViewAndLayoutItem viewAndLayoutItem =
                        (ViewAndLayoutItem)viewGroupItem.AddChild(viewItemName, Kind.View, FolderType.No);
                    viewAndLayoutItem.Layout = layout;
                    var properties = new Dictionary<string, string>();
                    properties.Add("CameraId", this.pttVideo.CameraId.ObjectId.ToString());
                    viewAndLayoutItem.InsertBuiltinViewItem(0, ViewAndLayoutItem.CameraBuiltinId, properties);
                    // Saving the view and flagging the group as modified both run on the UI
                    // thread.
                    this.Invoke(new Action(() => viewAndLayoutItem.Save()));
                    this.Invoke(new Action(() => tempGroupItem.PropertiesModified()));


                    // The floating-window command is sent only when at least one screen and one
                    // window exist and the new view is found by name among the group's children.
                    MultiWindowCommandData multiData = new MultiWindowCommandData();
                    //Choose the first screen that we find.
                    var screens = Configuration.Instance.GetItemsByKind(Kind.Screen);
                    if ((screens != null) && (screens.Count > 0))
                    {
                        multiData.Screen = screens[0].FQID;
                        //Select the window to open within, choose the first one that we find
                        var windows = Configuration.Instance.GetItemsByKind(Kind.Window);
                        if ((windows != null) && (windows.Count > 0))
                        {
                            multiData.Window = windows[0].FQID;
                            //Look through the windows available, selecting the one that we want.
                            foreach (Item window in viewGroupItem.GetChildren())
                            {
                                // Matches the view created above by its numbered name.
                                if (window.Name.Equals(viewItemName))
                                {
                                    multiData.View = window.FQID;
                                    multiData.X = 200;
                                    multiData.Y = 200;
                                    multiData.Height = 500;
                                    multiData.Width = 500;
                                    multiData.MultiWindowCommand = "OpenFloatingWindow";
                                    multiData.PlaybackSupportedInFloatingWindow = true;
                                    this.Invoke(new Action(() => EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.MultiWindowCommand, multiData))));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Select an item in the current view by index (0-24)
        /// </summary>
        /// <param name="index"></param>
        private void SelectCameraViewItem(int index) 
        {
            // LayoutIndex is the position inside the currently shown view, counted from 0.
            Message mes = new Message("SmartClient.SetSelectedViewItemCommand",
                new SetSelectedViewItemData { MoveCommand = "Index", LayoutIndex = index });
            EnvironmentManager.Instance.SendMessage(mes);
        }

        /// <summary>
        /// Find item in a view where this camera is shown
        /// </summary>
        /// <param name="view"></param>
        /// <param name="selectCameraIndex"></param>
        /// <returns></returns>
        private bool FindCameraViewItem(Item view, out int selectCameraIndex)
        {
            // Scans the view's children in order and returns true at the first whose CameraId
            // property matches this tile; the out value stays -1 when none match. A CameraId value
            // that Guid.Parse cannot read throws and ends the scan.
            selectCameraIndex = -1;
            if (view.HasChildren != VideoOS.Platform.HasChildren.No)
            {
                //Look for the Properties for each Child Item
                var tempItems = view.GetChildren();
                for (int i = 0; i < tempItems.Count; i++)
                {
                    var item = tempItems[i];
                    //The view, when configured, will have the cameraId in items configured as the camera.
                    string stringValue;
                    bool foundMax = item.Properties.TryGetValue("CameraId", out stringValue);
                    if (foundMax)
                    {
                        Guid cameraId = Guid.Parse(stringValue);
                        if (HasCamera(cameraId))
                        {
                            selectCameraIndex = i;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Initial ui setup
        /// </summary>
        private void TalkGroupTile_Load ( Object sender, EventArgs e ) {
            // Runs when the tile first loads. It fills the names from the share item, fixes the
            // button colours, applies the theme colours, collapses the tile to its compact size
            // and only then sets loaded, so audio signals can act.
            labelCamera.Text = pttVideo.CameraLabel;
            labelTalkgroup.Text = pttVideo.Talkgroup;

            //these don't theme well...
            buttonShare.BackColor = Color.DeepSkyBlue;
            buttonPTT.BackColor = Color.Red;
            buttonShare.ForeColor = Color.Black;
            buttonPTT.ForeColor = Color.Black;

            var theme = ClientControl.Instance.Theme;

            labelCamera.ForeColor = theme.TextColor;
            labelCamera.BackColor = theme.BackgroundColor;

            labelTalkgroup.ForeColor = theme.TextColor;
            labelTalkgroup.BackColor = theme.BackgroundColor;

            // Every tile starts in the compact form, without the title, mute box and share button.
            SetSize(false);

            loaded = true;
        }

        private void Blinker_Tick ( Object sender, EventArgs e )
        {
            System.Diagnostics.Trace.WriteLine("Timer Tick !!!!!!!!!!!!!!!!!!");
            // The interval doubles as the phase flag. At 750 the name was just shown, so it is now
            // hidden for 250 ms; any other value, including the first 1000, shows it for 750 ms.
            if (blinker.Interval == 750)
            {
                labelTalkgroup.ForeColor = System.Drawing.Color.Transparent;
                blinker.Interval = 250;
            }
            else
            {
                labelTalkgroup.ForeColor = talkingColor;
                blinker.Interval = 750;
            }
        }

        /// <summary>
        /// Order: select this tile, let the parent panel note the talker, call SipMuteCall(false),
        /// then start transmitting. MouseUp undoes these steps in reverse.
        /// </summary>
        private void ButtonPTT_MouseDown ( Object sender, MouseEventArgs e ) {
            SelectTile();

            ParentUC?.TrackTalker(this);
            ShareSidePanelPlugin.Instance.SipMuteCall(false);

            Manager.StartTransmit(); 
        }
        private void ButtonPTT_MouseUp ( Object sender, MouseEventArgs e ) {
            // Reverses MouseDown: stop transmitting, call SipMuteCall(true), then end talker
            // tracking before the camera search starts on the thread pool.
            Manager.StopTransmit();

            ShareSidePanelPlugin.Instance.SipMuteCall(true);
            ParentUC?.TrackTalkerEnd(this);

            //Show the camera immediately, when the talking ends.
            Task.Run(() =>
            {
                this.SelectCameraView();
            });
        }

        private void ButtonShare_MouseDown(object sender, MouseEventArgs e)
        {
            // Pressing the share button selects the tile and searches for its camera view, just
            // like a click elsewhere on the tile.
            Component_MouseDown(sender, e);
        }

        private void ButtonShare_MouseUp(object sender, MouseEventArgs e)
        {
            
        }

        #endregion



    }
}
