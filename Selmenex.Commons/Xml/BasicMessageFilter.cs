/*
 * Collects message types for an IMessageFilter. addMessageType returns the filter so calls can be
 * chained, duplicates are kept, and getTypes returns the live list rather than a copy.
 */
using System.Collections.Generic;

namespace Selmenex.Commons.Xml
{
    public class BasicMessageFilter : IMessageFilter
    {
        public BasicMessageFilter addMessageType(MessageType type)
        {
            mFilters.Add(type);
            return this;
        }

        public List<MessageType> getTypes()
        {
            return mFilters;
        }

        private List<MessageType> mFilters = new List<MessageType>();
    }
}
