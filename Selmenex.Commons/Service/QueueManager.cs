using System;
using System.Collections.Generic;
using System.Linq;
using Selmenex.Commons.Xml;

namespace Selmenex.Commons.Service
{
    /// <summary>
    ///  Support classes for parsing and handling incoming XML messages.
    ///  These objects function as a queue of inbound messages from the server
    /// </summary>
    public class QueueManager : IQueueManagement
    {

        /// <summary>
        /// Listeners are held weakly, so registering never keeps a listener alive; collected
        /// entries are dropped lazily during notification.
        /// </summary>
        private List<WeakReference<IXmlMessageEventListener>> mMessageListeners =
            new List<WeakReference<IXmlMessageEventListener>>();
        /// <summary>
        /// Per-type lists also hold weak references; one listener appears once in each list for
        /// every type its filter names.
        /// </summary>
        private Dictionary<MessageType, List<WeakReference<IXmlMessageEventListener>>> mTypeMessageListeners =
            new Dictionary<MessageType, List<WeakReference<IXmlMessageEventListener>>>();

        /// <summary>
        ///  Adds a listener to this object.
        /// </summary>
        /// <param name="listener"></param>
        public void register(IXmlMessageEventListener listener)
        {
            // Every method locks on this instance and the lock is re-entrant, so nested calls from
            // public methods into helpers do not deadlock.
            lock (this)
            {
                if (listener != null)
                {
                    // A listener with a filter goes only into the per-type table and never into
                    // the unfiltered list, so it hears only its types.
                    if (listener.Filter() != null)
                    {
                        loadTypeFiltered(listener.Filter().getTypes(), listener);
                    }
                    else
                    {
                        // Registering the same listener twice adds two references, so it is
                        // notified twice per message.
                        mMessageListeners.Add(new WeakReference<IXmlMessageEventListener>(listener));
                    }
                }
            }
        }

        /// <summary>
        ///  Removes a listener from this object.
        /// </summary>
        /// <param name="listener"></param>
        /// <returns></returns>
        public bool removeListener(IXmlMessageEventListener listener)
        {
            lock (this)
            {
                bool removedPlain = removeReference(mMessageListeners, listener);
                // Both removals must run even if the first succeeds, because a listener can sit in
                // either collection.
                bool removedFiltered = removeFilteredListeners(listener);
                if (removedPlain || removedFiltered) { return true; }
                else { return false; }
            }
        }

        /// <summary>
        ///  Removes all listeners. Should be called when this object is no longer needed
        /// </summary>
        /// <param name="reason"></param>
        public void shutdown(string reason)
        {
            lock (this)
            {
                // Copies are iterated, so a listener may remove itself from inside Shutdown; one
                // filtered on several types is told once.
                var told = new HashSet<IXmlMessageEventListener>();
                if (mMessageListeners != null)
                {
                    foreach (WeakReference<IXmlMessageEventListener> reference  in mMessageListeners.ToArray())
                    {
                        IXmlMessageEventListener listener = null;
                        if (reference.TryGetTarget(out listener) && told.Add(listener))
                        {
                            // Shutdown is called inside the lock, so a listener that calls back
                            // into this object re-enters the same lock.
                            listener.Shutdown(reason);
                        }
                    }
                }

                if (mTypeMessageListeners != null)
                {
                    var values = mTypeMessageListeners.Values;
                    if (values != null && values.Count() > 0)
                    {
                        foreach (List<WeakReference<IXmlMessageEventListener>> groups in values.ToArray())
                        {
                            if (groups != null && groups.Count > 0)
                            {
                                foreach (WeakReference<IXmlMessageEventListener> reference in groups.ToArray())
                                {
                                    IXmlMessageEventListener listener = null;
                                    if (reference.TryGetTarget(out listener) && told.Add(listener))
                                    {
                                        listener.Shutdown(reason);
                                    }
                                }
                            }
                        }
                    }
                }
                // Clearing happens after all listeners were told, so each reachable listener gets
                // its Shutdown before losing registration.
                clean();
            }
        }

        /// <summary>
        ///  Clean both type filters and weak reference list of listeners
        /// </summary>
        public void clean()
        {
            lock (this)
            {
                mMessageListeners.Clear();
                mTypeMessageListeners.Clear();
            }
        }

        /// <summary>
        ///  Notifies listeners a message arrived.
        /// </summary>
        /// <param name="message"></param>
        public void notifyListeners(XmlEventMessage message)
        {
            lock (this)
            {
                // Filtered listeners are notified before unfiltered ones.
                notifyTypeListeners(message);

                notifyListListeners(mMessageListeners, message);
            }
        }

        /// <summary>
        ///  Notifies listeners of filtered types a message arrived.
        /// </summary>
        /// <param name="message"></param>
        protected void notifyTypeListeners(XmlEventMessage message)
        {
            lock (this)
            {
                // Messages with no payload or of None type reach only unfiltered listeners.
                if (message.Message != null && message.Message.getMessageType() != MessageType.None)
                {
                    List<WeakReference<IXmlMessageEventListener>> listeners = null;
                    if(mTypeMessageListeners.TryGetValue(message.Message.getMessageType(), out listeners))
                    {
                        notifyListListeners(listeners, message);
                    }
                }
            }
        }

        /// <summary>
        ///  notify a list of listeners. Null references are removed.
        /// </summary>
        /// <param name="listeners"></param>
        /// <param name="message"></param>
        protected void notifyListListeners(List<WeakReference<IXmlMessageEventListener>> listeners, XmlEventMessage message)
        {
            lock (this)
            {
                // Iterating a copy lets a listener register or remove listeners from inside
                // OnMessage without breaking the loop.
                var array = listeners.ToArray();
                var removeList = new List<WeakReference<IXmlMessageEventListener>>();
                try
                {
                    //Lets notify all the listeners
                    foreach (WeakReference<IXmlMessageEventListener> reference in array)
                    {
                        IXmlMessageEventListener listener = null;
                        if (reference.TryGetTarget(out listener))
                        {
                            try
                            {
                                // A failing listener is swallowed so the remaining listeners still
                                // get the message.
                                listener.OnMessage(message);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        else
                        {
                            removeList.Add(reference);
                        }
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    //Lets clean our list
                    foreach (WeakReference<IXmlMessageEventListener> reference in removeList)
                    {
                        mMessageListeners.Remove(reference);
                        List<WeakReference<IXmlMessageEventListener>> groups = null;
                        // Dead references are removed only from the list for this message's type;
                        // dead entries in other type lists stay until a message of that type
                        // arrives. A message with no payload has no type list.
                        if (message.Message != null && mTypeMessageListeners.TryGetValue(message.Message.getMessageType(), out groups))
                        {
                            if (groups != null)
                            {
                                groups.Remove(reference);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        ///  Load our type filter table with new filtered entries
        /// </summary>
        /// <param name="types"></param>
        /// <param name="listener"></param>
        internal void loadTypeFiltered(List<MessageType> types, IXmlMessageEventListener listener)
        {
            lock (this)
            {
                // The filter is read again here, so the types passed in and the filter's current
                // types could differ; only the passed list is iterated.
                if (listener.Filter().getTypes() != null)
                {
                    foreach (MessageType type in types)
                    {
                        List<WeakReference<IXmlMessageEventListener>> list = null;
                        if (!mTypeMessageListeners.TryGetValue(type, out list) || list == null)
                        {
                            list = new List<WeakReference<IXmlMessageEventListener>>();
                            list.Add(new WeakReference<IXmlMessageEventListener>(listener));
                            mTypeMessageListeners[type] = list;
                        }
                        else
                        {
                            list.Add(new WeakReference<IXmlMessageEventListener>(listener));
                            mTypeMessageListeners[type] = list;
                        }
                    }
                }
            }
        }

        /// <summary>
        ///  Remove a listener that had a type filter
        /// </summary>
        /// <param name="listener"></param>
        /// <returns></returns>
        private bool removeFilteredListeners(IXmlMessageEventListener listener)
        {
            lock (this)
            {
                bool result = false;
                if (listener != null)
                {
                    if (listener.Filter() != null)
                    {
                        List<MessageType> types = listener.Filter().getTypes();
                        if (types != null)
                        {
                            foreach (MessageType type in types)
                            {
                                List<WeakReference<IXmlMessageEventListener>> list = null;
                                if (mTypeMessageListeners.TryGetValue(type, out list))
                                {
                                    // Only the last type's result is kept, so true from an earlier
                                    // type can be overwritten by false from a later one.
                                    result = removeReference(list, listener);
                                }
                            }
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        ///  Remove weak refereces from a list
        /// </summary>
        /// <param name="list"></param>
        /// <param name="reference"></param>
        /// <returns></returns>
        private bool removeReference(List<WeakReference<IXmlMessageEventListener>> list,
            IXmlMessageEventListener reference)
        {
            lock (this)
            {
                bool removed = false;
                // Walking backwards keeps indexes valid while removing; every matching entry is
                // removed, so duplicate registrations go together.
                for (var i = list.Count - 1; i >= 0; i--)
                {
                    WeakReference<IXmlMessageEventListener> element = list[i];
                    IXmlMessageEventListener listener = null;
                    if (element.TryGetTarget(out listener))
                    {
                        // Comparison is by reference identity; dead references are left in place
                        // here.
                        if (listener == reference)
                        {
                            list.RemoveAt(i);
                            removed = true;
                        }
                    }
                }
                return removed;
            }
        }
    }
}
