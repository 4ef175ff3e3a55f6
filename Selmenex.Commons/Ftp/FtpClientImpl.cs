using System;
using System.IO;

using Selmenex.Commons.Data;
using Selmenex.Commons.Xml.Message.Client;
using Selmenex.Util;

namespace Selmenex.Commons.Ftp
{
    /// <summary>
    /// Ftp client allowing interactions utilizing an <see cref="IFtpClient"/>. 
    /// </summary>
    internal sealed class FtpClientImpl : IFtpClient
    {
        private Log LOG;

        /// <summary>
        /// LOG is an instance field, so it is always null at this point and every instance creates
        /// its own log.
        /// </summary>
        public FtpClientImpl()
        {
            if(LOG == null)
            {
                LOG = LogFactory.Create("FtpClientImpl", LogFactory.CreateType);
            }
        }

        /// <summary>
        /// Event for when the client registers with the TIM call control service.
        /// </summary>
        /// <param name="ftpAddr"> The response from the TIM call control service. </param>
        public void onRegister(FtpAddrReceived ftpAddr)
        {
            try
            {
                // When the address is malformed, the old mUrl and mPassword stay in place, or null
                // if no registration has succeeded yet.
                mUrl = new Uri(ftpAddr.FtpUri);
                mPassword = ftpAddr.Password;
            }
            catch (UriFormatException e)
            {
                LOG.Write(LogLevel.Error, "Failed to register FtpClientImpl", e);
            }
        }

        public bool sendFile(FileInfo file, IncidentFile incidentFile, IFileProgress fileProgress)
        {
            // A new FtpsClient is built for each transfer, using the address from the last
            // registration.
            FtpsClient client = new FtpsClient(mUrl, mPassword);
            return client.sendFile(file, incidentFile, fileProgress);
        }

        public bool retrieveFile(IncidentFile incidentFile, FileInfo destinationFile, IFileProgress fileProgress)
        {
            FtpsClient client = new FtpsClient(mUrl, mPassword);
            return client.retrieveFile(incidentFile, destinationFile, fileProgress);
        }

        private string mPassword;
        private Uri mUrl;
    }
}
