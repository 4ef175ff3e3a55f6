/*
 * Turns an XML string into a list of messages and pushes that list to every subscribed observer.
 * The constructor takes one pull parser from the factory, and each parse call reuses it: parse
 * replaces the parser's input, moves to the first tag, and hands the parser to readMessage.
 * readMessage requires a root "Message" element and passes each start tag to a reader chosen by
 * element name. Elements with no reader are reported to the error listener and skipped. Failures
 * are wrapped twice, first in ServiceException by readMessage and then in XMLException by parse.
 * Dispose completes and drops the observers and disposes the parser.
 */
using System;
using System.Collections.Generic;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Service;
using Selmenex.Commons.Util;

namespace Selmenex.Commons.Xml.Parser
{
    [Serializable]
    public class MessageParserImpl : IObservable<List<IMessage>>, IMessageParser, IDisposable
    {
        /// <summary>
        /// Receives an XML_PARSE_ERROR report for each element that has no matching reader; parsing
        /// then goes on.
        /// </summary>
        [NonSerialized]
        private IApiErrorListener ErrorController;

        [NonSerialized]
        private XmlPullParser mParser;

        [NonSerialized]
        private List<IObserver<List<IMessage>>> observers = new List<IObserver<List<IMessage>>>();

        public MessageParserImpl(IApiErrorListener errorController)
        {
            ErrorController = errorController;
            var factory = DotNetParserFactory.getInstance();
            mParser = factory.getPullParser();
        }

        public void parse(string input)
        {
            if (input != null)
            {
                try
                {
                    mParser.SetInput(input);
                    // SetInput leaves the parser at None, so this step moves it to the first
                    // element and lets the Require in readMessage see a StartTag; a leading
                    // declaration, comments and whitespace are passed over.
                    mParser.NextTag();
                    // Observers are notified inside the try, so an exception from OnNext is also
                    // wrapped in XMLException, except the filtered one that notifyObservers
                    // swallows.
                    notifyObservers(readMessage(mParser));
                }
                catch (Exception e)
                {
                    throw new XMLException("MessageParserImpl - Error with mParser ", e);
                }
            }
            else throw new XMLException("provided inputstream is null", new ArgumentNullException("input"));
        }

        protected List<IMessage> readMessage(XmlPullParser parser)
        {
            List<IMessage> msgList = new List<IMessage>();
            try
            {
                parser.Require(XmlPullParser.NodeType.StartTag, "Message");
                // Every StartTag met by the loop goes to a reader, and end tags are ignored. For
                // <Message><A/><B/></Message>, the loop handles A, then B, then the closing
                // Message tag, and stops at EndDocument.
                while (parser.NextTag() != XmlPullParser.NodeType.EndDocument)
                {
                    if (parser.GetEventType() == XmlPullParser.NodeType.StartTag)
                    {
                        string name = parser.GetName();
                        try
                        {
                            msgList.Add(Parser.getReaderInstance(name).Read(parser));
                        }
                        catch (UnfoundReaderTypeException e)
                        {
                            // The error is only reported, so an element with no reader costs only
                            // itself and the elements after it are still read.
                            ErrorController.OnError(CApiErrorListener.XML_PARSE_ERROR, "Couldn't find reader, skipping: " + Parser.Skip(parser), new ServiceException("", e));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure throws away every message collected so far, because the list is
                // never returned.
                throw new ServiceException("Unable to handle message from Server", e);
            }
            return msgList;
        }

        public void notifyObservers(List<IMessage> data)
        {
            // Iterates over a copy, so an observer may subscribe or unsubscribe during OnNext and
            // every observer still gets this list.
            try
            {
                // If an InvalidOperationException with that message text escapes an observer, it
                // is swallowed and delivery to the remaining observers stops.
                foreach (var item in observers.ToArray()) { item.OnNext(data); }
            }
            catch (InvalidOperationException e) when (e.Message.StartsWith("Collection was modified"))
            {


            }
        }

        public IDisposable Subscribe(IObserver<List<IMessage>> observer)
        {
            // Subscribing the same observer twice adds it only once, but each call still returns a
            // new Unsubscriber over the shared list.
            if (!observers.Contains(observer))
                observers.Add(observer);

            return new Unsubscriber<List<IMessage>>(observers, observer);
        }

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Works on a copy, so an observer may unsubscribe from inside OnCompleted. The
                // list is then cleared and later parse calls reach no one.
                foreach (var observer in observers.ToArray())
                    if (observer != null) observer.OnCompleted();
                observers.Clear();
                mParser.Dispose();
            }
        }
        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
