/*
 * Wraps an XmlReader in a pull interface that reports only start tags, text, end tags and end of
 * document. SetInput swaps in a new string source and sets the state to None, and it must come
 * before Next, NextTag, Require or IsEmptyElement, which use the reader. Next moves past every
 * other node kind and reports an empty element as a StartTag followed by a made-up EndTag. NextTag
 * repeats Next past text. The last reported type is kept in currentType, which Require and
 * GetEventType read.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;

namespace Selmenex.Commons.Xml.Parser
{
    /// <summary>
    /// This has been created to make .NET and Java implementations identical
    /// </summary>
    public class XmlPullParser : IDisposable
    {
        public enum NodeType
        {
            None,
            StartTag,
            Text,
            EndTag,
            EndDocument,
        }

        private XmlReader reader;
        private TextReader stream;
        private NodeType currentType;

        /// <summary>
        /// Only these node kinds stop Next. Declarations, comments, whitespace and CDATA are read
        /// past silently.
        /// </summary>
        private static XmlNodeType[] stops = new XmlNodeType[] { XmlNodeType.Element, XmlNodeType.EndElement, XmlNodeType.Text };

        public void SetInput(string input)
        {
            // Closes the previous source before replacing it, ignoring any error, so one parser
            // can take many inputs in turn.
            if (stream != null)
            {
                try { stream.Dispose(); } catch { }
            }
            if (reader != null)
            {
                try { reader.Dispose(); } catch { }
            }

            stream = new StringReader(input);
            reader = XmlReader.Create(stream);
            currentType = NodeType.None;
        }

        public void Require(NodeType requireType, string nodeName = null)
        {
            // .net XmlReader Type has None as a value whereas Java has the first event as StartTag
            if (requireType >= NodeType.None && requireType <= NodeType.EndDocument)
            {
                if (currentType != requireType)
                {


                    // On an empty element the state is still StartTag, because Next has not yet
                    // produced its EndTag. For <A/>, Require(EndTag, "A") therefore passes.
                    if (requireType != NodeType.EndTag || currentType != NodeType.StartTag || !IsEmptyElement)
                    { 
                        string errormessage = string.Format("Expected {0} tag, but actual tag is {1}.", requireType, currentType);
                        if (currentType == NodeType.StartTag || currentType == NodeType.EndTag)
                        {
                            errormessage += string.Format(" Name is '{0}'.", reader.Name);
                        }
                        throw new XMLException(errormessage);
                    }
                }

                if (currentType == NodeType.StartTag || currentType == NodeType.EndTag)
                {
                    if (!string.IsNullOrEmpty(nodeName))
                    {
                        // Compares LocalName, so any prefix is ignored. For a made-up EndTag the
                        // reader is still on the empty element, so its name is the one checked.
                        if (reader.LocalName != nodeName)
                        {
                            throw new XMLException(
                                string.Format("Expected {0} tag with name {1}, but actual name is {2}.", requireType, nodeName, reader.LocalName));
                        }
                    }
                }
            }
        }

        public NodeType Next()
        {
            // 空要素はReadが発動しない為正規化 
            if (reader.IsEmptyElement && currentType == NodeType.StartTag)
            {
                return currentType = NodeType.EndTag;
            }

            // 内容のあるタグならばスキップされる
            bool result;
            do
            {
                result = reader.Read();
            }
            while (result && !stops.Contains(reader.NodeType));

            // When Read returns false the input is used up, and every later call reports
            // EndDocument again.
            if (!result)
            {
                return currentType = NodeType.EndDocument;
            }

            // Only Element, Text and EndElement reach here, because of the stops filter.
            return currentType = this.convertType(reader.NodeType);
        }

        /// <summary>
        /// loose stop-position-next
        /// </summary>
        /// <returns></returns>
        public NodeType NextTag()
        {
            NodeType type;
            do
            {
                // Next can produce only StartTag, Text, EndTag or EndDocument, so this loop
                // returns a tag or EndDocument and never None.
                type = Next();
            }
            while (type == NodeType.Text);
            return type;
        }

        public string GetName()
        {
            if (reader == null) return null;
            return reader.LocalName;
        }

        public string GetText()
        {
            // On an element node the reader's Value is empty; the text itself comes back only
            // after Next reports Text.
            return reader?.Value;
        }

        public NodeType GetEventType()
        {
            return currentType;
        }

        public int GetDepth()
        {
            if (reader == null) throw new InvalidOperationException();
            return reader.Depth;
        }

        public bool IsEmptyElement => reader.IsEmptyElement; 

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Closes the reader before the stream under it and ignores any error from
                    // either.
                    if (reader != null) reader.Close();
                    if (stream != null) stream.Close();
                }
                catch { }
            }
        }
        #endregion

        private NodeType convertType(XmlNodeType nodeType)
        {
            switch (nodeType)
            {
                case XmlNodeType.Element:
                    return NodeType.StartTag;
                case XmlNodeType.Text:
                    return NodeType.Text;
                case XmlNodeType.EndElement:
                    return NodeType.EndTag;
                case XmlNodeType.None:
                    return NodeType.None;
                default:
                    // Kinds outside the mapping leave the reported type unchanged.
                    return currentType;
            }
        }
    }
}
