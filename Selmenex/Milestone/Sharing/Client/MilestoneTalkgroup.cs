/*
 * Links one incident instance's audio to a camera tile. The constructor makes this object the
 * tile's Manager, so the tile and the talkgroup point at each other. When received audio starts or
 * stops, the Talking flag flips and the tile is told. When it stops, LastTalker is raised with the
 * tile. StartTransmit and StopTransmit forward to whatever instance was set through Talkgroup, and
 * the other listener callbacks only write a trace line.
 */
using Selmenex.Commons;
using Selmenex.Commons.Data;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Xml.Message;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Selmenex.Milestone.Sharing.Client
{
    class MilestoneTalkgroup : IIncidentInstanceListener
    {
        private CameraTile tile = null;
        private IIncidentInstance instance = null;

        /// <summary>
        /// The Manager link is made only when a tile is given; with a null tile the talker methods
        /// do nothing and TalkgroupName returns null.
        /// </summary>
        public MilestoneTalkgroup(CameraTile theTile)
        {
            this.tile = theTile;
            if (theTile != null)
                theTile.Manager = this;
        }

        // Talker
        public event EventHandler<LastTalkerEventArgs> LastTalker;
        /// <summary>
        /// Stays false when there is no tile, because Talker and ResetTalker assign it only inside
        /// the tile-guarded call.
        /// </summary>
        public bool Talking { get; private set; } = false;

        [SuppressMessage("Microsoft.Performance", "CA1811",
            Justification = "Want it anyway.")]
        public string TalkgroupName
        {
            get { return tile?.TalkgroupName; }
        }

        [SuppressMessage("Microsoft.Performance", "CA1811",
            Justification = "Want it anyway.")]
        public IIncidentInstance Talkgroup
        {
            get { return this.instance; }
            // No check is made; setting null turns StartTransmit and StopTransmit into no-ops that
            // return false.
            set { this.instance = value; }
        }

        public CameraTile Tile
        {
            get { return tile; }
        }

        /// <summary>
        /// Returns false without any call when no instance is set; true only means the request was
        /// handed to the instance.
        /// </summary>
        public Boolean StartTransmit()
        {
            if (instance != null)
            {
                instance.audioTxTransmission(true);
                return true;
            }
            return false;
        }

        public Boolean StopTransmit()
        {
            if (instance != null)
            {
                instance.audioTxTransmission(false);
                return true;
            }
            return false;
        }

        public void Talker()
	    {
            // The assignment sits inside the argument, so Talking changes only when a tile exists,
            // and the tile gets the same value.
            if (tile != null) tile.ReceivingAudio(Talking = true);
	    }
     
        public void ResetTalker()
	    {
            if (tile != null) tile.ReceivingAudio(Talking = false);
	    }

        public void OnNewTextMessage(TextMessage textMessage)
        {
            Trace.WriteLine("OnNewTextMessage...");

        }

        public void OnFileAvailable(IncidentFile file)
        {
            Trace.WriteLine("OnFileAvailable...");
        }

        public void OnFileUnavailable(string identifier)
        {
            Trace.WriteLine("OnFileUnavailable...");
        }

        public void OnFileUpdate(IncidentFile file)
        {
            Trace.WriteLine("OnFileUpdate...");
        }

        public void OnVideoAvailable(UpdateIncidentNetConduit conduit)
        {
            Trace.WriteLine("OnVideoAvailable...");
        }

        public void OnVideoUnavailable(string name) 
        {
            Trace.WriteLine("OnVideoUnavailable...");
        }

        public void OnAudioReceived(Endpoint endpoint, AudioType type) 
        {
            Trace.WriteLine("OnAudioReceived...");
            // Endpoint and audio type are ignored, so audio of any kind from any endpoint marks
            // the talkgroup as talking.
            Talker();
        }

        public void OnAudioReceivedStopped(Endpoint endpoint, AudioType type) 
        {
            Trace.WriteLine("OnAudioReceivedStopped...");
            ResetTalker();
            // Reset runs first, so LastTalker handlers already see Talking as false; the event
            // needs the tile because its args carry it.
            if (tile != null) OnLastTalker(new LastTalkerEventArgs(tile));
        }

        public void OnAudioTransmitting(AudioType type) 
        {
            Trace.WriteLine("OnAudioTransmitting...");
        }

        public void OnAudioTransmittingStopped(AudioType type)
        {
            Trace.WriteLine("OnAudioTransmittingStopped...");
        }

        public void OnUpdateMember(IncidentMember member)
        {
            Trace.WriteLine("OnUpdateMember...");
        }

        public void OnRemoveMember(IncidentMember member)
        {
            Trace.WriteLine("OnRemoveMember...");
        }

        public void OnIncidentDeleted()
        {
            Trace.WriteLine("OnIncidentDeleted...");
        }

        public void OnRequestExternalChannel(Endpoint endpoint, List<ChannelSelection> channels)
        {
            Trace.WriteLine("OnRequestExternalChannel...");
        }

        internal void OnLastTalker(LastTalkerEventArgs e)
        {
            // The null-conditional call makes raising the event harmless when nothing has
            // subscribed.
            LastTalker?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Carries the tile whose received audio has just stopped, for LastTalker subscribers.
    /// </summary>
    class LastTalkerEventArgs : EventArgs
    {
        public LastTalkerEventArgs(CameraTile camera)
        {
            this.Tile = camera;
        }

        public CameraTile Tile { get; private set; }
    }
}
