/*
 * Declares one method that returns a List of MessageType values.
 */
using Selmenex.Commons.Xml;
using System.Collections.Generic;

namespace Selmenex.Commons.Xml
{
    public interface IMessageFilter
    {
        List<MessageType> getTypes();
    }
}
