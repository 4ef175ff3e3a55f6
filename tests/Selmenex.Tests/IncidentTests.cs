using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Selmenex.Commons;
using Selmenex.Commons.Data;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Session;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Message.Client;
using Xunit;

namespace Selmenex.Tests
{
    /// <summary>
    /// Incidents between two signed-in sessions, through the gateway of the server stand-in.
    /// </summary>
    [Collection("Database")]
    public class IncidentTests : System.IDisposable
    {
        private readonly ServerStandIn mStandIn = new ServerStandIn();
        /// <summary>
        /// The session-level listeners are passed in at sign-in. Tests pull typed messages such as
        /// Invitation and SipAddrReceived from them with Next&lt;T&gt;.
        /// </summary>
        private readonly RecordingSessionListener mBobHears = new RecordingSessionListener();
        private readonly RecordingSessionListener mDanHears = new RecordingSessionListener();
        private readonly IEPSession mBob, mDan;

        public IncidentTests()
        {
            // Sign-in happens in the constructor, so every test starts with both sessions signed
            // in with Role.COMMAND.
            mBob = mStandIn.SignIn("bob", "bob-pw", Role.COMMAND, mBobHears);
            mDan = mStandIn.SignIn("dan", "dan-pw", Role.COMMAND, mDanHears);
        }

        public void Dispose()
        {
            mDan.shutdown();
            mBob.shutdown();
            mStandIn.Dispose();
        }

        /// <summary>
        /// Records what an incident, or one incident instance, tells its listener.
        /// </summary>
        internal class Heard : ICreateIncidentListener, IIncidentListener, IIncidentInstanceListener, IVideoShareListener, IVideoReceiveListener
        {
            /// <summary>
            /// Every recorded callback adds exactly one string here, and Saw removes strings in the
            /// order they arrived.
            /// </summary>
            public readonly BlockingCollection<string> Events = new BlockingCollection<string>();

            /// <summary>
            /// Each TryTake waits up to 10 seconds, and non-matching events are thrown away. For
            /// example, with "talking" and then "hearing Bob" queued, Saw("hearing Bob") drops
            /// "talking", so a later Saw("talking") would wait for a new event. Two Saw calls must
            /// therefore ask in arrival order. The method returns false only when no event at all
            /// arrives within 10 seconds.
            /// </summary>
            public bool Saw(string what)
            {
                string e;
                while (Events.TryTake(out e, 10000)) if (e == what) return true;
                return false;
            }

            public void onCreate(Incident incident) { Events.Add("created " + incident.IncidentNetName); }
            public void onError(UserMessage message) { Events.Add("error"); }
            public void OnIncidentAdded(Incident incident) { Events.Add("added " + incident.IncidentNetName); }
            /// <summary>
            /// Additions are recorded by incident name, but removals by incident id, because only
            /// the id is used here.
            /// </summary>
            public void OnIncidentRemoved(Incident incident) { Events.Add("removed " + incident.IncidentNetId); }
            public void OnNewTextMessage(TextMessage textMessage) { Events.Add("text " + textMessage.Message); }
            public void OnFileAvailable(IncidentFile file) { Events.Add("file " + file.Identifier); }
            public void OnFileUnavailable(string identifier) { Events.Add("no file " + identifier); }
            /// <summary>
            /// This callback records nothing, so Saw can never wait for a file update.
            /// </summary>
            public void OnFileUpdate(IncidentFile file) { }
            public void OnVideoAvailable(UpdateIncidentNetConduit conduit) { Events.Add("video " + conduit.Name); }
            public void OnVideoUnavailable(string name) { Events.Add("no video " + name); }
            public void OnAudioReceived(Endpoint endpoint, AudioType type) { Events.Add("hearing " + endpoint.Name); }
            public void OnAudioReceivedStopped(Endpoint endpoint, AudioType type) { Events.Add("quiet " + endpoint.Name); }
            public void OnAudioTransmitting(AudioType type) { Events.Add("talking"); }
            public void OnAudioTransmittingStopped(AudioType type) { Events.Add("stopped talking"); }
            public void OnUpdateMember(IncidentMember member) { Events.Add("member " + member.EndpointId + " " + member.Status); }
            public void OnRemoveMember(IncidentMember member) { Events.Add("gone " + member.EndpointId); }
            public void OnIncidentDeleted() { Events.Add("deleted"); }
            public void OnRequestExternalChannel(Endpoint endpoint, List<ChannelSelection> channels) { }
            public void onStreamReady(string stream) { Events.Add("ready " + stream); }
            public void onVideoStart(string uri) { Events.Add("watching " + uri); }
            public void onVideoStop() { Events.Add("stopped watching"); }
        }

        /// <summary>
        /// Invitations that a session passes on to the rest of the program.
        /// </summary>
        class PassedOn : IXmlMessageEventListener
        {
            public readonly BlockingCollection<Invitation> Invitations = new BlockingCollection<Invitation>();

            /// <summary>
            /// The filter admits only G_INVITATION messages, which is what makes the cast to
            /// Invitation in OnMessage hold.
            /// </summary>
            public IMessageFilter Filter() { return new BasicMessageFilter().addMessageType(MessageType.G_INVITATION); }
            public void OnMessage(XmlEventMessage message) { Invitations.Add((Invitation)message.Message); }
            public void Shutdown(string reason) { }
        }

        [Fact]
        public void CreatedIncidentsReachEverySession()
        {
            var danHears = new Heard();
            // Dan's callback is registered before Bob creates the incident, so Dan's "added" event
            // cannot be missed.
            mDan.IncidentManager.addIncidentCallback(danHears);
            var bobHears = new Heard();
            // The incident is created as secure, which is checked against the cache below.
            mBob.IncidentManager.createIncident("Dock Fire", true, bobHears);
            Assert.True(bobHears.Saw("created Dock Fire"));
            Assert.True(danHears.Saw("added Dock Fire"));
            // Single also proves that Bob's cache holds exactly one incident with this name.
            Incident dock = mBob.IncidentManager.getAllIncidents().Single(i => i.IncidentNetName == "Dock Fire");
            Assert.Equal(Incident.EType.INCIDENT, mBob.IncidentManager.getIncidentById(dock.IncidentNetId).Type);
            Assert.True(mBob.IncidentManager.getIncidentById(dock.IncidentNetId).Secure);

            // A 21-character name is refused by a thrown IncidentException when it is called, not
            // through the listener's onError.
            var tooLong = Assert.Throws<IncidentException>(() => mBob.IncidentManager.createIncident(new string('x', 21), false, bobHears));
            Assert.Equal(IncidentException.EType.INVALID_INCIDENT, tooLong.ErrorCode);
        }

        [Fact]
        public void InvitedSessionsJoinOrRefuse()
        {
            var bobHears = new Heard();
            mBob.IncidentManager.createIncident("Pier Fire", false, bobHears);
            Assert.True(bobHears.Saw("created Pier Fire"));
            // Despite its name, dockId holds the id of "Pier Fire", and dock below is that
            // incident's instance.
            string dockId = mBob.IncidentManager.getAllIncidents().Single(i => i.IncidentNetName == "Pier Fire").IncidentNetId;
            // The instance reports to bobHears, so member changes of this incident reach Bob's
            // Heard.
            IIncidentInstance dock = mBob.IncidentManager.getIncidentInstance(dockId, bobHears);

            var passedOn = new PassedOn();
            // The listener is registered before the invitation is sent, so the passed-on copy
            // cannot be missed.
            mDan.registerListener(passedOn);
            dock.inviteEndpointToIncident("iws/EMS/Dan");
            // The invitation reaches Dan twice: through the sign-in listener here, and through the
            // registered IXmlMessageEventListener checked below.
            Invitation invitation = mDanHears.Next<Invitation>();
            Assert.Equal("Pier Fire", invitation.Incident.IncidentNetName);
            Assert.Equal("Bob", invitation.InvitingEndpoint.Name);
            Assert.True(passedOn.Invitations.TryTake(out Invitation passed, 10000));
            Assert.Equal("Bob", passed.InvitingEndpoint.Name);
            mDan.IncidentManager.acceptInvite(invitation);
            // Dan's acceptance comes back to the inviter as a member update whose status is
            // ACCEPTED.
            Assert.True(bobHears.Saw("member iws/EMS/Dan ACCEPTED"));
            Assert.Contains(dock.getMembers(), m => m.EndpointId == "iws/EMS/Dan" && m.Status == IncidentMember.EStatus.ACCEPTED);

            // Both sessions of this process share one cache, so which of them reports a removal
            // varies; the cache itself tells.
            dock.removeEndpointFromIncident("iws/EMS/Dan");
            Assert.True(ServerStandIn.Eventually(() => !dock.getMembers().Any(m => m.EndpointId == "iws/EMS/Dan")));
            dock.inviteEndpointToIncident("iws/EMS/Dan");
            // A refused invitation leaves Dan out of the members, and, as the locked check below
            // shows, out of the server's invited list too.
            mDan.IncidentManager.rejectInvite(mDanHears.Next<Invitation>());
            Assert.True(ServerStandIn.Eventually(() => !dock.getMembers().Any(m => m.EndpointId == "iws/EMS/Dan")));
            // The stand-in changes its lists under its data lock, so they are read under it.
            lock (mStandIn.Server.Data)
            {
                Assert.DoesNotContain("iws/EMS/Dan", mStandIn.Server.Data.Incident(dockId).Members);
                Assert.DoesNotContain("iws/EMS/Dan", mStandIn.Server.Data.Incident(dockId).Invited);
            }

            // The instance for "in-harbor" is fetched without a listener, only to move a channel
            // member from it into the new incident.
            mBob.IncidentManager.getIncidentInstance("in-harbor", null).moveMember("chan/Fire/Engine 1", dockId);
            Assert.True(ServerStandIn.Eventually(() => mStandIn.Server.Data.Incident(dockId).Members.Contains("chan/Fire/Engine 1")));
            // The move must leave the source incident as well as fill the target.
            lock (mStandIn.Server.Data) Assert.DoesNotContain("chan/Fire/Engine 1", mStandIn.Server.Data.Incident("in-harbor").Members);

            dock.inviteEndpointToIncident("iws/EMS/Dan");
            mDan.IncidentManager.acceptInvite(mDanHears.Next<Invitation>());
            Assert.True(ServerStandIn.Eventually(() => mStandIn.Server.Data.Incident(dockId).Members.Contains("iws/EMS/Dan")));
            // Leaving is done from Dan's own instance, and the server drops him from the members.
            mDan.IncidentManager.getIncidentInstance(dockId, null).leaveIncident();
            Assert.True(ServerStandIn.Eventually(() => !mStandIn.Server.Data.Incident(dockId).Members.Contains("iws/EMS/Dan")));

            // A TNIC invitation, with a channel endpoint and a number, is checked only in the
            // server's invited list.
            dock.inviteTnicToIncident("chan/Police/Unit 7", "5551234");
            Assert.True(ServerStandIn.Eventually(() => mStandIn.Server.Data.Incident(dockId).Invited.Contains("chan/Police/Unit 7")));
        }

        [Fact]
        public void TextAndAudioReachTheOtherMember()
        {
            var bobHears = new Heard();
            var danHears = new Heard();
            // Both sessions open the existing talkgroup "tg-harbor-ops", each with its own Heard.
            IIncidentInstance bobHarbor = mBob.IncidentManager.getIncidentInstance("tg-harbor-ops", bobHears);
            IIncidentInstance danHarbor = mDan.IncidentManager.getIncidentInstance("tg-harbor-ops", danHears);

            bobHarbor.sendTextMessage("Gate 3 is open");
            Assert.True(danHears.Saw("text Gate 3 is open"));
            // The receiver sees the sender's display name "Bob", not the sign-in name "bob".
            Assert.Contains(danHarbor.getTextMessages(), t => t.Message == "Gate 3 is open" && t.SourceEndpointName == "Bob");
            // The sender's own instance also lists the message it sent.
            Assert.Contains(bobHarbor.getTextMessages(), t => t.Message == "Gate 3 is open");

            // Keying transmission makes the sender hear "talking" and the other member hear
            // "hearing Bob". The server records the sender's endpoint id as Talker.
            bobHarbor.audioTxTransmission(true);
            Assert.True(bobHears.Saw("talking"));
            Assert.True(danHears.Saw("hearing Bob"));
            Assert.Equal("iws/Police/Bob", mStandIn.Server.Data.Incident("tg-harbor-ops").Talker);
            bobHarbor.audioTxTransmission(false);
            Assert.True(danHears.Saw("quiet Bob"));
            // Releasing transmission clears the server's Talker to null.
            Assert.Null(mStandIn.Server.Data.Incident("tg-harbor-ops").Talker);
            // An instance keeps its listener, which the session holds only weakly.
            System.GC.KeepAlive(bobHarbor);
            System.GC.KeepAlive(danHarbor);
        }

        [Fact]
        public void TheSipAddressArrivesAfterSignIn()
        {
            // The SIP address is delivered to the session listener as its own message after
            // sign-in, and Next waits for it.
            Assert.Equal("sip:bob@127.0.0.1:5060", mBobHears.Next<SipAddrReceived>().SipUri);
        }
    
        [Fact]
        public void VideoIsSharedWatchedAndWithdrawn()
        {
            var bobHears = new Heard();
            var danHears = new Heard();
            IIncidentInstance bobHarbor = mBob.IncidentManager.getIncidentInstance("tg-harbor-ops", bobHears);
            IIncidentInstance danHarbor = mDan.IncidentManager.getIncidentInstance("tg-harbor-ops", danHears);

            // Bob's own listener is told the RTSP URL of his stream through onStreamReady.
            bobHarbor.startVideoTransmission("v=0", bobHears);
            Assert.True(bobHears.Saw("ready rtsp://127.0.0.1:8554/vnic-bob"));
            // The other member learns of the stream as a video conduit named after the stream's
            // last path part.
            Assert.True(danHears.Saw("video vnic-bob"));
            // Both sessions of this process write the one cache, so the conduit may stand twice.
            UpdateIncidentNetConduit conduit = danHarbor.getConduitsWithType(IncidentConduitType.VIDEO).First(c => c.Name == "vnic-bob");
            Assert.Contains(danHarbor.getConduits(), c => c.Name == "vnic-bob");

            var watcher = new Heard();
            // A separate Heard for the watcher keeps the stream events apart from danHears.
            danHarbor.videoRequestStream(conduit, watcher);
            Assert.True(watcher.Saw("watching rtsp://127.0.0.1:8554/vnic-bob"));
            // Stopping transmission ends the watcher's stream, withdraws the conduit, and finally
            // drops it from Dan's conduit list.
            bobHarbor.stopVideoTransmission();
            Assert.True(watcher.Saw("stopped watching"));
            Assert.True(danHears.Saw("no video vnic-bob"));
            Assert.True(ServerStandIn.Eventually(() => !danHarbor.getConduits().Any(c => c.Name == "vnic-bob")));
            System.GC.KeepAlive(bobHarbor);
        }

        [Fact]
        public void RadioControlsReachTheServer()
        {
            // The throwaway Heard only satisfies the listener argument, and no events of it are
            // checked.
            IIncidentInstance harbor = mBob.IncidentManager.getIncidentInstance("tg-harbor-ops", new Heard());
            harbor.sendRadioMonitorRequest("chan/Police/Unit 7", true);
            harbor.sendDtmfDigit("chan/Police/Unit 7", "5");
            harbor.muteTxAudio(true);

            // The gateway's record of received XML elements is read without a lock and polled
            // until all three requests are there.
            var received = mStandIn.Server.Gateway.Received;
            // The monitor request is matched only by the text "RadioMonitor" anywhere in a
            // DeviceControlRequest. muteTxAudio(true) is expected to arrive as a ConduitFlowStatus
            // whose RxEnable is "false".
            Assert.True(ServerStandIn.Eventually(() => received.Any(m => m.Name.LocalName == "SendDTMFDigits" && (string)m.Element("ToneSequence") == "5")
                && received.Any(m => m.Name.LocalName == "DeviceControlRequest" && m.ToString().Contains("RadioMonitor"))
                && received.Any(m => m.Name.LocalName == "ConduitFlowStatus" && (string)m.Element("RxEnable") == "false")));
        }
    }
}
