using System;
using System.Collections.Generic;
using System.Threading;
using Selmenex.Commons.Dao;
using Selmenex.Commons.Dao.Impl;
using Selmenex.Commons.Session;
using Selmenex.Commons.Util;
using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Xml.Parser;

namespace Selmenex.Commons.Service
{
    /// <summary>
    /// Takes each text the socket receives and handles it on one worker, in the order received:
    /// parses it, lets each message's DAO write it into the session's database, then publishes the
    /// message to the observers. Failures go to the error listener.
    /// </summary>
    public class MessageHandlerImpl : IMessageHandler, IObservable<IMessage>, IObserver<List<IMessage>>
    {
        /// <summary>
        /// What the socket hands over starts with the MLAPI header; the message itself starts here.
        /// </summary>
        private const string MESSAGE_START = "<Message>";

        private const int START_WAIT_MILLIS = 5 * 1000;

        private readonly IApiErrorListener mErrorListener;
        private readonly IInternalSession mSession;
        private readonly List<IObserver<IMessage>> mObservers = new List<IObserver<IMessage>>();
        private MessageParserImpl mParser;
        private IMessageFactoryDao mDaoFactory;
        private SingleThreadExecutor<string> mExecutor;
        private Thread mWorker;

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
            mExecutor = new SingleThreadExecutor<string>(handle);
        }

        public bool start()
        {
            mExecutor.Start();
            return SpinWait.SpinUntil(() => mExecutor.Ready, START_WAIT_MILLIS);
        }

        /// <summary>
        /// A message handled here may end the session itself; the worker then stops after that
        /// message rather than wait for itself.
        /// </summary>
        public void stop()
        {
            if (Thread.CurrentThread == mWorker)
                ThreadPool.QueueUserWorkItem(_ => mExecutor.Stop());
            else
                mExecutor?.Stop();
        }

        /// <summary>
        /// Text without a message, such as the blank lines the socket's liveness checks bring, is
        /// dropped.
        /// </summary>
        public void onMessage(string message)
        {
            int start = message == null ? -1 : message.IndexOf(MESSAGE_START, StringComparison.Ordinal);
            if (start >= 0)
            {
                mExecutor.Submit(message.Substring(start));
            }
        }

        private void handle(string message)
        {
            mWorker = Thread.CurrentThread;
            try
            {
                mParser.parse(message);
            }
            catch (ServiceException e)
            {
                mErrorListener?.OnError(8, "Unable to handle message from server: " + message, e);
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
                    mErrorListener?.OnError(8, "Unable to store " + message.getMessageType() + " message", e);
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
