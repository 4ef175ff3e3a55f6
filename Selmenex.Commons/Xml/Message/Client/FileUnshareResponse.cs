/*
 * Marks a BaseFile as the reply to a file unshare request: it supplies its message type and wraps
 * the base text in FileUnshareResponse{...}.
 */
using Selmenex.Commons.Data;
using Selmenex.Commons.Xml.Marshall;

using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message.Client
{
	/// <summary>
	/// Response to unshare a file.
	/// </summary>
	public class FileUnshareResponse : BaseFile
	{
	    public override MessageType getMessageType()
	    {
		    return MessageType.FileUnshareResponse;
	    }

	    public override string ToString()
	    {
		    return "FileUnshareResponse{" + base.ToString() + '}';
	    }
    }
}
