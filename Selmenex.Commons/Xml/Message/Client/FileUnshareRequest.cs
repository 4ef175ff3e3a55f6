/*
 * Describes a request to stop sharing a file. Its nested Builder packages one as a ConduitDatagram
 * on the "file" conduit, copying the file's identifier into the request. The source endpoint comes
 * from the session data and the incident id from the file.
 */
using Selmenex.Commons.Data;
using Selmenex.Commons.Xml.Marshall;

using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace Selmenex.Commons.Xml.Message.Client
{
	/// <summary>
	/// Request to unshare a file.
	/// </summary>
	public class FileUnshareRequest : BaseFile, IXmlSerializable
	{
	    public override MessageType getMessageType()
	    {
		    return MessageType.FileUnshareRequest;
	    }

	    public override string ToString()
	    {
		    return "FileUnshareRequest{" + base.ToString() + '}';
	    }

        public class Builder
	    {
		    private static readonly string FILE = "file";
		    private IEPSession mSession;
		    private IncidentFile mFile;

		    public Builder(IEPSession session, IncidentFile file)
		    {
			    mSession = session;
			    mFile = file;
		    }

		    /// <summary>
		    /// Reads the session and file only now, so both must be non-null and their current
		    /// values are used; each call creates a new request and datagram.
		    /// </summary>
		    public ConduitDatagram build()
		    {
			    FileUnshareRequest request = new FileUnshareRequest()
			    {
				    Identifier = mFile.Identifier
			    };

			    return new ConduitDatagram()
			    {
				    Object = request,
				    Conduit = FILE,
				    SourceEndpointId = mSession.SessionData.EndpointId,
				    IncidentNetId = mFile.IncidentId
			    };
		    }
	    }
    }
}
