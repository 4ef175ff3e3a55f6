/*
 * Feeds MLAPI-framed XML into MessageHandlerImpl as if it came off the socket, and checks both the
 * messages it publishes and the rows it leaves in the "tests" SQLite cache. The session is built
 * with null collaborators and given the cache through reflection. The handler is then built with
 * the session's error controller, initialised and started before an Observer subscribes. Each
 * onMessage is followed by Observer.Next, so the message has been published before the cache is
 * queried. The handler is stopped in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using Selmenex.Commons;
using Selmenex.Commons.Dao;
using Selmenex.Commons.Service;
using Selmenex.Commons.Session;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Message;
using Xunit;

namespace Selmenex.Tests
{
    /// <summary>
    /// Texts as the gateway socket hands them over, through MessageHandlerImpl into the session's
    /// SQLite cache. The tests that use the process-wide cache run one at a time, in the collection
    /// "Database", as the library's sessions do.
    /// </summary>
    [Collection("Database")]
    public class MessageHandlerTests
    {
        /// <summary>
        /// Collects published messages so the test can wait for each one in turn.
        /// </summary>
        class Observer : IObserver<IMessage>
        {
            public readonly BlockingCollection<IMessage> Received = new BlockingCollection<IMessage>();

            public IMessage Next()
            {
                IMessage message;
                // A message that is not published within 10 seconds fails the test with this text.
                Assert.True(Received.TryTake(out message, 10000), "no message published");
                return message;
            }

            public void OnNext(IMessage value) { Received.Add(value); }

            public void OnError(Exception error) { }

            public void OnCompleted() { }
        }

        /// <summary>
        /// Content-Length counts UTF-8 bytes, not characters. For example, "&lt;a/&gt;" gives
        /// "MLAPI/1.0\r\nContent-Length: 4\r\n\r\n&lt;a/&gt;", and each "ß" would count as 2.
        /// </summary>
        internal static string Framed(string xml)
        {
            return "MLAPI/1.0\r\nContent-Length: " + Encoding.UTF8.GetByteCount(xml) + "\r\n\r\n" + xml;
        }

        [Fact]
        public void ReceivedMessagesFillTheLocalCache()
        {
            IDatabase database = DatabaseFactoryImpl.getDatabase("tests");
            // The session gets an empty ConnectionInfo and null for its other three arguments,
            // because only its Database and ErrorController are used here.
            var session = new EPSWSession(new ConnectionInfo(), Role.TEAM, null, null, null);
            // The Database property is set through reflection, so the handler writes to the
            // "tests" cache.
            typeof(EPSWSession).GetProperty("Database").SetValue(session, database);
            IMessageHandler handler = new MessageHandlerImplBuilder { Listener = session.ErrorController, Session = session }
                .createMessageHandlerImpl();
            // init runs before start, and start must report success before any text is fed in.
            handler.init();
            Assert.True(handler.start());
            var observer = new Observer();
            ((IObservable<IMessage>)handler).Subscribe(observer);
            try
            {
                // A newline ahead of the frame header is tolerated.
                handler.onMessage("\n" + Framed("<Message><DefineEndpoint><EndpointId>cache-ep</EndpointId><Type>IWS</Type>" +
                    "<Agency>Fire</Agency><Name>Engine 1</Name><Status>UP</Status></DefineEndpoint></Message>"));
                Assert.Equal(MessageType.DefineEndpoint, observer.Next().getMessageType());
                var endpoint = database.getEndpointDatabaseWorker().findEndpoint("cache-ep");
                Assert.Equal("Engine 1", endpoint.Name);
                Assert.Equal("Fire", endpoint.Agency);

                // The update changes the name that the define set, from "Engine 1" to "Engine 2".
                handler.onMessage(Framed("<Message><UpdateEndpoint><EndpointId>cache-ep</EndpointId><Name>Engine 2</Name>" +
                    "<Location>0, 0</Location></UpdateEndpoint></Message>"));
                Assert.Equal(MessageType.UpdateEndpoint, observer.Next().getMessageType());
                Assert.Equal("Engine 2", database.getEndpointDatabaseWorker().findEndpoint("cache-ep").Name);

                handler.onMessage(Framed("<Message><RemoveEndpoint><EndpointId>cache-ep</EndpointId></RemoveEndpoint></Message>"));
                Assert.Equal(MessageType.RemoveEndpoint, observer.Next().getMessageType());
                // After the remove, findEndpoint returns null instead of a row.
                Assert.Null(database.getEndpointDatabaseWorker().findEndpoint("cache-ep"));

                // The name arrives percent-encoded and is stored decoded: "North%20Fire" becomes
                // "North Fire".
                handler.onMessage(Framed("<Message><DefineIncidentNet><IncidentNetId>cache-in</IncidentNetId><Agency>Fire</Agency>" +
                    "<IncidentNetName>North%20Fire</IncidentNetName><Secure>false</Secure></DefineIncidentNet></Message>"));
                Assert.Equal(MessageType.DefineIncidentNet, observer.Next().getMessageType());
                Assert.Equal("North Fire", database.getIncidentDatabaseWorker().findIncident("cache-in").IncidentNetName);
            }
            finally
            {
                handler.stop();
            }
        }
    }
}
