/*
 * Tests the message layer from both ends. MessageMarshaller output is parsed back by
 * MessageParserImpl and compared by value. The parser's error reporting and its XMLException and
 * ServiceException failures are checked. Equals is tested across message types, and
 * FileShareRequest is run through XmlSerializer. The endpoint and incident database workers are
 * queried with filters and ordering. Collector serves at once as the parser's observer and as its
 * IApiErrorListener, so a single Parse call yields both messages and error codes. RoundTrip checks
 * the frame header before it parses only the XML part.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Selmenex.Commons.Dao;
using Selmenex.Commons.Data;
using Selmenex.Commons.Service;
using Selmenex.Commons.Xml;
using Selmenex.Commons.Xml.Marshall;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Message.Client;
using Selmenex.Commons.Xml.Parser;
using Xunit;

namespace Selmenex.Tests
{
    [Collection("Database")]
    public class MessageLayerTests
    {
        /// <summary>
        /// Parsed messages arrive in batches as lists, and errors arrive as integer type codes.
        /// </summary>
        class Collector : IObserver<List<IMessage>>, IApiErrorListener
        {
            public readonly List<IMessage> Messages = new List<IMessage>();
            public readonly List<int> Errors = new List<int>();

            public void OnNext(List<IMessage> value) { Messages.AddRange(value); }

            public void OnError(Exception error) { }

            public void OnCompleted() { }

            public void OnError(int type, string message, ServiceException serviceException) { Errors.Add(type); }
        }

        static Collector Parse(string xml)
        {
            var collector = new Collector();
            // The same collector is both the error listener given to the constructor and the
            // subscriber of parsed batches.
            var parser = new MessageParserImpl(collector);
            parser.Subscribe(collector);
            // The caller reads the collector as soon as parse returns.
            parser.parse(xml);
            return collector;
        }

        static IMessage RoundTrip(IEpswMarshallable message)
        {
            string text = new MessageMarshaller().marshall(message);
            // The header is cut off at the first "<Message>", and the remaining XML is what
            // Content-Length must count in UTF-8 bytes.
            string xml = text.Substring(text.IndexOf("<Message>", StringComparison.Ordinal));
            Assert.StartsWith("MLAPI/1.0\r\nContent-Length: " + System.Text.Encoding.UTF8.GetByteCount(xml) + "\r\n\r\n", text);
            return Assert.Single(Parse(xml).Messages);
        }

        [Fact]
        public void MarshalledMessagesParseBackToTheSameValues()
        {
            var connect = new Connect
            {
                Username = "unit7", CallSign = "unit7", RequestedCapabilities = "@Team/",
                ApiVersion = "1.0", Options = new Options { VideoSetupProtocol = "SIP" }
            };
            // Assert.Equal relies on the message classes comparing their content, which
            // MessagesCompareByTheirContent checks.
            Assert.Equal(connect, RoundTrip(connect));

            var datagram = new ConduitDatagram
            {
                IncidentNetId = "in-1", SourceEndpointId = "ep-1", Conduit = "text", Datagram = "Größe & <Ordnung>"
            };
            Assert.Equal(datagram, RoundTrip(datagram));

            var dtmf = new SendDtmfDigits { IncidentNetId = "in-1", EndpointId = "ep-1", ToneSequence = "5#" };
            Assert.Equal(dtmf, RoundTrip(dtmf));
        }

        [Fact]
        public void UnknownElementsAreReportedAndSkippedAndBrokenTextIsRefused()
        {
            // The unknown element is reported once with error code 13 and skipped, and the
            // KeepAliveRequest after it is still parsed.
            Collector result = Parse("<Message><NoSuchMessage><Id>1</Id></NoSuchMessage><KeepAliveRequest/></Message>");
            Assert.Equal(new List<int> { 13 }, result.Errors);
            Assert.Equal(MessageType.KeepAliveRequest, Assert.Single(result.Messages).getMessageType());

            // Unclosed text and a root other than Message both throw XMLException instead of being
            // reported.
            Assert.Throws<XMLException>(() => Parse("<Message><KeepAliveRequest>"));
            Assert.Throws<XMLException>(() => Parse("<Other/>"));

            // The channel list is whitespace-separated "number:name" pairs with percent-encoded
            // names. "7:Fire%20Ops" gives 7 and "Fire Ops", "8:Dock" gives 8 and "Dock", and the
            // doubled and trailing spaces add no entries.
            var channels = (RequestExternalChannelSelection)Assert.Single(Parse("<Message><RequestExternalChannelSelection>" +
                "<Channels>7:Fire%20Ops  8:Dock </Channels></RequestExternalChannelSelection></Message>").Messages);
            Assert.Equal(new[] { "7|Fire Ops", "8|Dock" }, channels.Channels.Select(c => c.Channel + "|" + c.Name));

            var parser = new XmlPullParser();
            parser.SetInput("<Other><Title>t</Title></Other>");
            // NextTag positions the parser on <Other>, and the UserMessage reader refuses that
            // element with a ServiceException.
            parser.NextTag();
            Assert.Throws<ServiceException>(() => Parser.getReaderInstance("UserMessage").Read(parser));
        }

        [Fact]
        public void MessagesCompareByTheirContent()
        {
            Assert.NotEqual(new CreateIncidentNet { IncidentNetName = "Pier" }, new CreateIncidentNet { IncidentNetName = "Dock" });
            Assert.NotEqual(new UpdateIncidentNetMember { EndpointId = "ep-1" }, new UpdateIncidentNetMember { EndpointId = "ep-2" });
            // Equals returns false for null and for an object of another type, instead of
            // throwing.
            Assert.False(new Endpoint().Equals(null));
            Assert.False(new Incident().Equals("in-1"));

            // FileShareRequest must keep Identifier and Title through a plain XmlSerializer round
            // trip.
            var serializer = new XmlSerializer(typeof(FileShareRequest));
            var text = new StringWriter();
            using (var writer = System.Xml.XmlWriter.Create(text))
                serializer.Serialize(writer, new FileShareRequest { Identifier = "f-1", Title = "Plan" });
            var read = (FileShareRequest)serializer.Deserialize(new StringReader(text.ToString()));
            Assert.Equal("f-1", read.Identifier);
            Assert.Equal("Plan", read.Title);
        }

        [Fact]
        public void EndpointQueriesApplyFiltersAndOrder()
        {
            IDatabase database = DatabaseFactoryImpl.getDatabase("tests");
            IEndpointDatabaseWorker endpoints = database.getEndpointDatabaseWorker();
            // Each row is "id:name:agency", written with updateEndpoint.
            foreach (var row in new[] { "q-1:Bravo:Harbor North", "q-2:alpha:Harbor South", "q-3:Charlie:Inland", "q-4:Delta:harbor" })
            {
                string[] parts = row.Split(':');
                endpoints.updateEndpoint(new Endpoint { EndpointId = parts[0], Name = parts[1], Agency = parts[2] });
            }

            // START matching ignores case, so "HARBOR" takes Harbor North, Harbor South and harbor
            // but not Inland. The expected descending order Delta, Bravo, alpha is
            // case-insensitive, because an ordinal order would put "alpha" first.
            var startsWithHarbor = new EndpointFilter().addAgencyFilter("HARBOR", FilterMatcher.START, Operator.AND);
            var byNameDescending = new EndpointOrderBy().orderByEndpointName(OrderBy.DESCENDING);
            Assert.Equal(new[] { "Delta", "Bravo", "alpha" },
                endpoints.findAllEndpoints(startsWithHarbor, byNameDescending).Select(e => e.Name).ToArray());

            // The two agency conditions combine as either-or: EXACT "harbor" takes q-4 and END
            // "land" takes q-3 (Inland), giving Charlie, Delta in ascending order.
            var exactOrEnd = new EndpointFilter()
                .addAgencyFilter("harbor", FilterMatcher.EXACT, Operator.OR)
                .addAgencyFilter("land", FilterMatcher.END, Operator.AND);
            var byNameAscending = new EndpointOrderBy().orderByEndpointName(OrderBy.ASCENDING);
            Assert.Equal(new[] { "Charlie", "Delta" },
                endpoints.findAllEndpoints(exactOrEnd, byNameAscending).Select(e => e.Name).ToArray());

            // ANY finds "north" inside "Harbor North", and together with the exact name "bravo"
            // only q-1 is left. A null order is accepted.
            var anyNorthAndName = new EndpointFilter()
                .addAgencyFilter("north", FilterMatcher.ANY, Operator.AND)
                .addEndpointNameFilter("bravo", FilterMatcher.EXACT, Operator.AND);
            Assert.Equal("q-1", Assert.Single(endpoints.findAllEndpoints(anyNorthAndName, null)).EndpointId);

            IIncidentDatabaseWorker incidents = database.getIncidentDatabaseWorker();
            incidents.updateIncidentFile(new IncidentFile { Identifier = "q-file", IncidentId = "q-in", Title = "Plan", Location = "plan.pdf" });
            // The second update has the same Identifier, an empty Title and no IncidentId. The
            // stored Title stays "Plan", while Location takes the new value.
            incidents.updateIncidentFile(new IncidentFile { Identifier = "q-file", Title = "", Location = "plan-2.pdf" });
            IncidentFile file = incidents.findIncidentFile("q-file");
            Assert.Equal("Plan", file.Title);
            Assert.Equal("plan-2.pdf", file.Location);
        }
    }
}
