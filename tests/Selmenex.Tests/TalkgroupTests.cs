/*
 * Works session.TalkgroupManager against an InteropServer and checks each change both in the
 * server's data and in the manager's own lists. xUnit builds a new instance for each test, so each
 * test gets a fresh server and a TEAM-role session signed in by the constructor. Dispose shuts
 * that session down before it disposes the server. Most manager calls report their outcome
 * asynchronously to an Outcomes listener, whose Next blocks for the next one, but some refusals
 * are thrown by the call itself.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Selmenex.Commons;
using Selmenex.Commons.Dao;
using Selmenex.Commons.Data;
using Selmenex.Commons.Http;
using Selmenex.Commons.Http.Message;
using Selmenex.Commons.Session;
using Xunit;

namespace Selmenex.Tests
{
    /// <summary>
    /// session.TalkgroupManager against the TIM service of the server stand-in.
    /// </summary>
    [Collection("Database")]
    public class TalkgroupTests : System.IDisposable
    {
        private readonly ServerStandIn mStandIn = new ServerStandIn();
        private readonly IEPSession mCarol;

        public TalkgroupTests()
        {
            mCarol = mStandIn.SignIn("carol", "carol-pw", Role.TEAM);
        }

        /// <summary>
        /// Null for success, else the failure.
        /// </summary>
        class Outcomes : ITalkgroupCompletionListener
        {
            /// <summary>
            /// Success is queued as null, so Next returns null for success and the exception
            /// otherwise.
            /// </summary>
            public readonly BlockingCollection<SessionException> Heard = new BlockingCollection<SessionException>();

            /// <summary>
            /// Waits up to ten seconds and fails the test when no outcome arrives.
            /// </summary>
            public SessionException Next()
            {
                Assert.True(Heard.TryTake(out SessionException outcome, 10000), "no outcome");
                return outcome;
            }

            public void onSuccess() { Heard.Add(null); }

            public void onFailure(SessionException exception) { Heard.Add(exception); }
        }

        public void Dispose()
        {
            // The session is shut down while its server still runs.
            mCarol.shutdown();
            mStandIn.Dispose();
        }

        /// <summary>
        /// A new order-by on every read, sorting talkgroups by name ascending.
        /// </summary>
        private static TalkgroupOrderBy ByName => new TalkgroupOrderBy().orderByTalkgroupName(OrderBy.ASCENDING);

        [Fact]
        public void ListsTalkgroupsAndTheirMembers()
        {
            ITalkgroupManager talkgroups = mCarol.TalkgroupManager;
            // The fresh server data holds one ad hoc talkgroup and one managed talkgroup.
            Assert.Equal(new[] { "Fire Team" }, talkgroups.getAdhocTalkgroups(ByName).Select(t => t.Name));
            Assert.Equal(new[] { "Harbor Ops" }, talkgroups.getManagedTalkgroups(ByName).Select(t => t.Name));
            Talkgroup harbor = talkgroups.getManagedTalkgroups(ByName).First();
            Assert.Equal("chan/Police/Unit 7", harbor.Creator);
            var byEndpoint = new TalkgroupEndpointOrderBy().orderByEndpointName(OrderBy.ASCENDING);
            // Members are sorted by endpoint name across agencies; the agency list is sorted by
            // the test because no order-by is passed.
            Assert.Equal(new[] { "Alice", "Bob", "Carol", "Engine 1", "Unit 7" }, talkgroups.getAllEndpointsInTalkgroup(harbor, byEndpoint).Select(e => e.Name));
            Assert.Equal(new[] { "Fire", "Police" }, talkgroups.getAllAgenciesInTalkgroup(harbor, null).Select(a => a.Label).OrderBy(a => a));
            Assert.Equal(new[] { "Bob", "Unit 7" }, talkgroups.getAllEndpointsInAgencyInTalkgroup(harbor, "Police", byEndpoint).Select(e => e.Name));
            // With a null filter, every blocked endpoint is found.
            Assert.Equal(new[] { "Unit 7" }, talkgroups.findBlockedEndpoints(null).Select(e => e.Name));

            var outcomes = new Outcomes();
            // The refresh completes through the listener and leaves the managed list unchanged.
            talkgroups.refreshManagedTalkgroups(outcomes);
            Assert.Null(outcomes.Next());
            Assert.Equal(new[] { "Harbor Ops" }, talkgroups.getManagedTalkgroups(ByName).Select(t => t.Name));
        }

        [Fact]
        public void AdhocTalkgroupsGoOnlineOfflineAndAway()
        {
            ITalkgroupManager talkgroups = mCarol.TalkgroupManager;
            var outcomes = new Outcomes();
            talkgroups.createAdhoc("Dock Crew", outcomes);
            Assert.Null(outcomes.Next());
            Talkgroup dock = talkgroups.getAdhocTalkgroups(ByName).Single(t => t.Name == "Dock Crew");
            // A new ad hoc talkgroup is stored on the server as inactive until it is taken online.
            Assert.False(mStandIn.Server.Data.Talkgroup("Dock Crew").Active);

            talkgroups.takeAdhocOnline(dock, outcomes);
            Assert.Null(outcomes.Next());
            Assert.True(mStandIn.Server.Data.Talkgroup("Dock Crew").Active);
            // Going online also brings an incident of the same name to the session, seen only
            // after a wait.
            Assert.True(ServerStandIn.Eventually(() => mCarol.IncidentManager.getAllIncidents().Any(i => i.IncidentNetName == "Dock Crew")));

            talkgroups.takeAdhocOffline(dock, outcomes);
            Assert.Null(outcomes.Next());
            Assert.False(mStandIn.Server.Data.Talkgroup("Dock Crew").Active);

            // Taking all ad hoc talkgroups offline also makes Fire Team inactive in the server
            // data.
            talkgroups.takeAllAdhocOffline(outcomes);
            Assert.Null(outcomes.Next());
            Assert.False(mStandIn.Server.Data.Talkgroup("Fire Team").Active);

            talkgroups.deleteAdhoc(dock, outcomes);
            Assert.Null(outcomes.Next());
            // Deleting removes the talkgroup from both the server data and the manager's list.
            Assert.Null(mStandIn.Server.Data.Talkgroup("Dock Crew"));
            Assert.DoesNotContain(talkgroups.getAdhocTalkgroups(ByName), t => t.Name == "Dock Crew");

            // A name starting with ! is refused by the call itself with INVALID_NAME, not through
            // the listener.
            var invalid = Assert.Throws<SessionException>(() => talkgroups.createAdhoc("!dock", outcomes));
            Assert.Equal(SessionException.ExceptionType.INVALID_NAME, invalid.ErrorCode);
            // The server refuses a name already used by the managed talkgroup; the failure arrives
            // through the listener as ADHOC_TALKGROUP, wrapping a TimFailure with code 409.
            talkgroups.createAdhoc("Harbor Ops", outcomes);
            var refused = outcomes.Next();
            Assert.Equal(SessionException.ExceptionType.ADHOC_TALKGROUP, refused.ErrorCode);
            Assert.Equal(409, Assert.IsType<TimFailure>(refused.InnerException).TimFailureCode);
        }

        [Fact]
        public void MembersAndBlocksChangeOnTheServer()
        {
            ITalkgroupManager talkgroups = mCarol.TalkgroupManager;
            var outcomes = new Outcomes();
            // Fire Team is the only ad hoc talkgroup in fresh data.
            Talkgroup fireTeam = talkgroups.getAdhocTalkgroups(ByName).Single();
            Endpoint medic = mCarol.EndpointManager.getEndpointById("chan/EMS/Medic 3");
            // addMember takes the endpoint first, while removeMember takes the talkgroup first.
            talkgroups.addMember(medic, fireTeam, outcomes);
            Assert.Null(outcomes.Next());
            Assert.Contains("chan/EMS/Medic 3", mStandIn.Server.Data.Talkgroup("Fire Team").Members);
            talkgroups.removeMember(fireTeam, medic, outcomes);
            Assert.Null(outcomes.Next());
            Assert.DoesNotContain("chan/EMS/Medic 3", mStandIn.Server.Data.Talkgroup("Fire Team").Members);

            Endpoint dan = mCarol.EndpointManager.getEndpointById("iws/EMS/Dan");
            talkgroups.addMembers(new List<Endpoint> { medic, dan }, fireTeam, outcomes);
            Assert.Null(outcomes.Next());
            Assert.Subset(new HashSet<string>(mStandIn.Server.Data.Talkgroup("Fire Team").Members), new HashSet<string> { "chan/EMS/Medic 3", "iws/EMS/Dan" });
            // removeMember also accepts a TalkgroupEndpoint built from the endpoint's id, agency
            // and name.
            TalkgroupEndpoint danInTeam = new TalkgroupEndpoint { EndpointId = dan.EndpointId, Agency = dan.Agency, EndpointName = dan.Name };
            talkgroups.removeMember(fireTeam, danInTeam, outcomes);
            Assert.Null(outcomes.Next());
            Assert.DoesNotContain("iws/EMS/Dan", mStandIn.Server.Data.Talkgroup("Fire Team").Members);
            Incident teamIncident = mCarol.IncidentManager.getAllIncidents().Single(i => i.IncidentNetName == "Fire Team");
            // addMember also accepts the talkgroup's incident in place of the Talkgroup.
            talkgroups.addMember(dan, teamIncident, outcomes);
            Assert.Null(outcomes.Next());
            Assert.Contains("iws/EMS/Dan", mStandIn.Server.Data.Talkgroup("Fire Team").Members);

            // Unblocking the single blocked endpoint empties both the server's blocks and the
            // manager's list.
            talkgroups.unBlockEndpoint(talkgroups.findBlockedEndpoints(null).Single(), outcomes);
            Assert.Null(outcomes.Next());
            Assert.Empty(mStandIn.Server.Data.Blocks);
            Assert.Empty(talkgroups.findBlockedEndpoints(null));
        }

        [Fact]
        public void CommandUsersMayNotManageTalkgroups()
        {
            IEPSession bob = mStandIn.SignIn("bob", "bob-pw", Role.COMMAND);
            try
            {
                // The call itself refuses a COMMAND-role session with INVALID_ROLE, so no listener
                // is passed.
                var refused = Assert.Throws<SessionException>(() => bob.TalkgroupManager.createAdhoc("Dock Crew", null));
                Assert.Equal(SessionException.ExceptionType.INVALID_ROLE, refused.ErrorCode);
            }
            finally
            {
                bob.shutdown();
            }
        }
    }
}
