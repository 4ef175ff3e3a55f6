/*
 * Signs in to an InteropServer through ServerStandIn and checks session status, refused sign-ins,
 * the endpoint and incident directory, password reset, shutdown and recovery from dropped
 * connections. xUnit builds a new SignInTests instance for each test, so each test gets its own
 * server, which Dispose stops. KeepAliveTests instead builds a server with changed keep-alive
 * settings inside a using block in each test. Listener callbacks arrive off the test thread, so
 * the recording lists are locked both when they are written and when ServerStandIn.Eventually
 * polls them.
 */
using System.Collections.Generic;
using System.Linq;
using Selmenex.Commons;
using Selmenex.Commons.Dao;
using Selmenex.Commons.Data;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Service;
using Selmenex.Commons.Session;
using Xunit;

namespace Selmenex.Tests
{
    [Collection("Database")]
    public class SignInTests : System.IDisposable
    {
        /// <summary>
        /// Harbor Fire also lists a member that the endpoint directory does not hold.
        /// </summary>
        private readonly ServerStandIn mStandIn = new ServerStandIn(data => data.Incident("in-harbor").Members.Add("chan/Fire/Engine 9"));

        /// <summary>
        /// Keeps only endpoint updates, under a lock on the list that the polling test also takes.
        /// </summary>
        class EndpointListener : IEndpointListener
        {
            public readonly List<Endpoint> Updated = new List<Endpoint>();

            public void OnEndpointAdded(Endpoint endpoint) { }

            public void OnEndpointRemoved(Endpoint endpoint) { }

            public void OnEndpointUpdated(Endpoint endpoint) { lock (Updated) Updated.Add(endpoint); }
        }

        public void Dispose()
        {
            mStandIn.Dispose();
        }

        [Fact]
        public void SignsInToConnected()
        {
            var listener = new RecordingSessionListener();
            IEPSession session = mStandIn.SignIn("bob", "bob-pw", Role.COMMAND, listener);
            try
            {
                Assert.Equal(SessionStatus.CONNECTED, session.SessionStatus);
                Assert.Equal("iws/Police/Bob", session.SessionData.EndpointId);
                Assert.Equal("Police", session.SessionData.Agency);
                Assert.Equal("Bob", session.SessionData.Name);
                // Connect reports these statuses in this order, and nothing else has been reported
                // by the time it returns.
                Assert.Equal(new List<SessionStatus> { SessionStatus.AUTHENTICATING, SessionStatus.CONNECTING, SessionStatus.CONNECTED },
                    listener.Statuses);
            }
            finally
            {
                session.shutdown();
            }
        }

        [Fact]
        public void RefusedSignInThrowsLoginException()
        {
            // A wrong password fails at authorization, while the right password with the TEAM role
            // fails as the wrong mode.
            var wrongPassword = Assert.Throws<LoginException>(() => mStandIn.SignIn("bob", "wrong", Role.COMMAND));
            Assert.Equal(LoginException.Code.BASIC_AUTHORIZATION, wrongPassword.ErrorCode);

            var wrongRole = Assert.Throws<LoginException>(() => mStandIn.SignIn("bob", "bob-pw", Role.TEAM));
            Assert.Equal(LoginException.Code.INCORRECT_MODE, wrongRole.ErrorCode);
            // Neither refused attempt leaves a sign-in on the gateway.
            Assert.Empty(mStandIn.Server.Gateway.SignedIn);
        }
    
        [Fact]
        public void EndpointDirectoryListsTheServersEndpointsAndIncidents()
        {
            IEPSession bob = mStandIn.SignIn("bob", "bob-pw", Role.COMMAND);
            try
            {
                IEndpointManager endpoints = bob.EndpointManager;
                var byName = new EndpointOrderBy().orderByEndpointName(OrderBy.ASCENDING);
                // The null filter takes every endpoint of the agency, and the order-by sorts them
                // by name.
                Assert.Equal(new[] { "Bob", "Unit 7" }, endpoints.getEndpointsInAgency("Police", null, byName).Select(e => e.Name));
                // The lower-case agency name with EXACT matching still selects Fire, and the CHAN
                // type narrows it to that agency's one channel endpoint.
                var chanInFire = new EndpointFilter().addAgencyFilter("fire", FilterMatcher.EXACT, Operator.AND);
                Assert.Equal("Engine 1", Assert.Single(endpoints.getAllEndpointsByType(Endpoint.EType.CHAN, chanInFire)).Name);
                Assert.Equal(Endpoint.EStatus.UP, endpoints.getEndpointById("iws/Police/Bob").Status);
                // Subset, because the server may hold more agencies than these three.
                Assert.Subset(new HashSet<string>(endpoints.getAllAgencies().Select(a => a.Label)), new HashSet<string> { "Fire", "Police", "EMS" });
                // The term po matches only Police, while null terms on the next line match every
                // agency.
                Assert.Equal("Police", Assert.Single(endpoints.advancedSearchAgencies(new List<string> { "po" }, null)).Label);
                Assert.Subset(new HashSet<string>(endpoints.advancedSearchAgencies(null, null).Select(a => a.Label)), new HashSet<string> { "Fire", "Police", "EMS" });
                Assert.Contains(bob.IncidentManager.getAllIncidents(), i => i.IncidentNetName == "Harbor Fire");
                // The constructor's data change also lists chan/Fire/Engine 9 in this incident,
                // but only members found in the endpoint directory come back, so one member
                // remains.
                Assert.Equal("chan/Fire/Engine 1", Assert.Single(bob.IncidentManager.getIncidentInstance("in-harbor", null).getMembers()).EndpointId);

                var listener = new EndpointListener();
                // Added before the second user signs in, so the update for that user's endpoint is
                // heard.
                endpoints.addEndpointCallback(listener);
                IEPSession dan = mStandIn.SignIn("dan", "dan-pw", Role.COMMAND);
                try
                {
                    // The update arrives asynchronously, hence the wait.
                    Assert.True(ServerStandIn.Eventually(() => { lock (listener.Updated) return listener.Updated.Any(e => e.EndpointId == "iws/EMS/Dan"); }));
                    Assert.Equal(Endpoint.EStatus.UP, endpoints.getEndpointById("iws/EMS/Dan").Status);
                }
                finally
                {
                    dan.shutdown();
                }
            }
            finally
            {
                bob.shutdown();
            }
        }

        [Fact]
        public void PasswordResetIsSentForKnownUsersOnly()
        {
            ILogin login = new LoginImplBuilder { Role = Role.COMMAND }.createLoginImpl();
            // A known user's reset reaches the connection server and is recorded there.
            login.sendPasswordReset("bob", mStandIn.Server.LoginAddress);
            Assert.Equal(new[] { "bob" }, mStandIn.Server.ConnectionServer.PasswordResets);

            // An unknown user's reset throws instead, with UNKNOWN_USER.
            var unknown = Assert.Throws<PasswordResetException>(() => login.sendPasswordReset("nobody", mStandIn.Server.LoginAddress));
            Assert.Equal(PasswordResetException.Code.UNKNOWN_USER, unknown.ErrorCode);
        }

        [Fact]
        public void ShutdownSaysGoodbyeAndStops()
        {
            IEPSession bob = mStandIn.SignIn("bob", "bob-pw", Role.COMMAND);
            bob.shutdown();
            // STOPPED is already set when shutdown returns, while the gateway records the
            // disconnect later, so only that check waits.
            Assert.Equal(SessionStatus.STOPPED, bob.SessionStatus);
            Assert.True(ServerStandIn.Eventually(() => mStandIn.Server.Gateway.Disconnects.Contains("bob")));
            Assert.Equal(new[] { "bob" }, mStandIn.Server.ConnectionServer.Logouts);
        }
    }

    [Collection("Database")]
    public class KeepAliveTests
    {
        [Fact]
        public void KeepsAliveAndReconnectsWhenTheSocketDrops()
        {
            // Both keep-alive settings are set to 1 so that keep-alive requests come well within
            // the ten-second waits.
            using (var standIn = new ServerStandIn(data => { data.KeepAliveWait = 1; data.KeepAliveTimeout = 1; }))
            {
                var listener = new RecordingSessionListener();
                IEPSession bob = standIn.SignIn("bob", "bob-pw", Role.COMMAND, listener);
                try
                {
                    // Two requests show that keep-alives repeat while the session stays connected.
                    Assert.True(ServerStandIn.Eventually(() => standIn.Server.Gateway.KeepAliveRequests >= 2));
                    Assert.Equal(SessionStatus.CONNECTED, bob.SessionStatus);

                    // After the drop the session must report RECONNECTING, connect and sign in at
                    // the gateway again, and fill its endpoint directory anew.
                    standIn.Server.Gateway.DropConnections();
                    Assert.True(ServerStandIn.Eventually(() => { lock (listener.Statuses) return listener.Statuses.Contains(SessionStatus.RECONNECTING); }));
                    Assert.True(ServerStandIn.Eventually(() => bob.SessionStatus == SessionStatus.CONNECTED && standIn.Server.Gateway.SignedIn.Contains("bob")));
                    Assert.True(ServerStandIn.Eventually(() => bob.EndpointManager.getEndpointById("chan/Police/Unit 7") != null));
                }
                finally
                {
                    bob.shutdown();
                }
            }
        }

        class ErrorListener : IApiErrorListener
        {
            /// <summary>
            /// Written under a lock on the list, which the polling test also takes.
            /// </summary>
            public readonly List<int> Types = new List<int>();

            public void OnError(int type, string message, ServiceException serviceException) { lock (Types) Types.Add(type); }
        }

        [Fact]
        public void ReportsAResetSocketAndReconnectsAtOnce()
        {
            // The default keep-alive (30 s, then 10 s) cannot end the session within the waits.
            using (var standIn = new ServerStandIn())
            {
                var errors = new ErrorListener();
                IEPSession bob = standIn.SignIn("bob", "bob-pw", Role.COMMAND, null, errors);
                try
                {
                    // Unlike the plain drop above, a reset must be noticed at once: error type 6
                    // is reported and the session is connected and signed in again within the
                    // wait.
                    standIn.Server.Gateway.DropConnections(reset: true);
                    Assert.True(ServerStandIn.Eventually(() => { lock (errors.Types) return errors.Types.Contains(6); }));
                    Assert.True(ServerStandIn.Eventually(() => bob.SessionStatus == SessionStatus.CONNECTED && standIn.Server.Gateway.SignedIn.Contains("bob")));
                }
                finally
                {
                    bob.shutdown();
                }
            }
        }
    }
}
