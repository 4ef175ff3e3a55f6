using System;
using System.Collections.Generic;
using Selmenex.Commons.Dao;
using Selmenex.Commons.Dao.Impl;
using Selmenex.Commons.Session;
using Selmenex.Commons.Util;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Parser;

namespace Selmenex.Commons.Service
{
    /// <summary>
    /// Handles each text the socket receives, on the socket's thread and in the order received:
    /// parses it, lets each message's DAO write it into the session's database, then publishes the
    /// message to the observers. Failures go to the error listener. A message is done before the
    /// socket reads on, so a Disconnect has shut the session down before the stream's end is seen.
    /// </summary>
    public class MessageHandlerImpl : IMessageHandler, IObservable<IMessage>, IObserver<List<IMessage>>
    {
        /// <summary>
        /// What the socket hands over starts with the MLAPI header; the message itself starts here.
        /// </summary>
        private const string MESSAGE_START = "<Message>";

        private readonly IApiErrorListener mErrorListener;
        private readonly IInternalSession mSession;
        private readonly List<IObserver<IMessage>> mObservers = new List<IObserver<IMessage>>();
        private MessageParserImpl mParser;
        private IMessageFactoryDao mDaoFactory;
        private volatile bool mRunning;

        /// <summary>
        /// Throws InvalidCastException unless the session also implements IInternalSession.
        /// </summary>
        public MessageHandlerImpl(IApiErrorListener errorListener, IEPSession session)
        {
            mErrorListener = errorListener;
            mSession = (IInternalSession) session;
        }

        public void init()
        {
            mParser = new MessageParserImpl(mErrorListener);
            mParser.Subscribe(this);
            mDaoFactory = new MessageFactoryDaoImpl(mSession.Database, mSession);
        }

        public bool start()
        {
            mRunning = mParser != null;
            return mRunning;
        }

        public void stop()
        {
            mRunning = false;
        }

        /// <summary>
        /// Text without a message, such as the blank lines the socket's liveness checks bring, is
        /// dropped, and so is any text once the handler is stopped.
        /// </summary>
        public void onMessage(string message)
        {
            int start = message == null ? -1 : message.IndexOf(MESSAGE_START, StringComparison.Ordinal);
            if (start < 0 || !mRunning)
            {
                return;
            }
            try
            {
                lock (mParser)
                {
                    mParser.parse(message.Substring(start));
                }
            }
            catch (ServiceException e)
            {
                mErrorListener?.OnError(CApiErrorListener.RECEIVE_ERROR, "Unable to handle message from server: " + message, e);
            }
        }

        /// <summary>
        /// Called by the parser with the messages of one text.
        /// </summary>
        public void OnNext(List<IMessage> messages)
        {
            foreach (IMessage message in messages)
            {
                try
                {
                    mDaoFactory.createMessageDao(message.getMessageType()).execute(message);
                }
                catch (ServiceException e)
                {
                    mErrorListener?.OnError(CApiErrorListener.RECEIVE_ERROR, "Unable to store " + message.getMessageType() + " message", e);
                }

                foreach (IObserver<IMessage> observer in mObservers.ToArray())
                {
                    observer.OnNext(message);
                }
            }
        }

        public void OnError(Exception error) {}

        public void OnCompleted() {}

        public IDisposable Subscribe(IObserver<IMessage> observer)
        {
            if (!mObservers.Contains(observer))
                mObservers.Add(observer);
            return new Unsubscriber<IMessage>(mObservers, observer);
        }
    }
}
