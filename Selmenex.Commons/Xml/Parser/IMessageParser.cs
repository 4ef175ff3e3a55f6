/*
 * Contract that takes a whole input String to parse and returns nothing.
 */
using System;

namespace Selmenex.Commons.Xml.Parser
{
    public interface IMessageParser
    {
        void parse(String input);
    }
}
