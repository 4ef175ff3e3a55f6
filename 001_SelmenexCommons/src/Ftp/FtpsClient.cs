using System;
using System.IO;
using System.Net;

using Selmenex.Commons.Data;

namespace Selmenex.Commons.Ftp
{
    internal class FtpsClient
    {
        private static Selmenex.Util.Log LOG;

        private static readonly string TEMP_EXT = ".tmp";

        private FtpWebRequest mClient;
        private Uri mUrl;
        private string mPassword;

        public FtpsClient(Uri url, string password)
        {
            mUrl = url;
            mPassword = password;
            // The cast fails unless the Uri uses the ftp scheme. EnableSsl makes the request use
            // explicit FTPS.
            mClient = (FtpWebRequest)(WebRequest.Create(url));
            mClient.EnableSsl = true;

            if (LOG == null)
            {
                LOG = Selmenex.Util.LogFactory.Create("FtpsClient", Selmenex.Util.LogFactory.CreateType);
            }
        }

        public bool sendFile(FileInfo file, IncidentFile incidentFile, IFileProgress fileProgress)
        {
            bool isReceived = false;
            FileStream outputStream = null;
            try
            {
                connect();
                outputStream = file.OpenRead();
            }
            catch (Exception e)
            {
                LOG.Write(Selmenex.Util.LogLevel.Error, "FtpClientImpl - Failed to send file", e);
            }
            finally
            {
                try
                {
                    if (outputStream != null)
                    {
                        // Errors while closing are swallowed so that disconnect always runs.
                        outputStream.Close();
                    }
                }
                catch (IOException) { }
                disconnect();
            }
            return isReceived;
        }

        public bool retrieveFile(IncidentFile incidentFile, FileInfo destinationFile, IFileProgress fileProgress)
        {
            bool isRetrieved = false;
            FileStream outputStream = null;
            // The download goes to "<Identifier>.tmp" in the destination folder and is moved into
            // place only after success.
            FileInfo file = new FileInfo(Path.Combine(destinationFile.Directory.FullName, incidentFile.Identifier + TEMP_EXT));
            try
            {
                connect();
                outputStream = file.OpenWrite();
            }
            catch (IOException e)
            {
                LOG.Write(Selmenex.Util.LogLevel.Error, "FtpClient failed to download file!", e);
            }
            finally
            {
                try
                {
                    if (outputStream != null)
                    {
                        outputStream.Close();
                    }
                }
                catch (IOException) { }
                disconnect();
                // The temp file is moved only when an existing destination file has been deleted
                // first; a destination that does not yet exist gets no move.
                if (isRetrieved && destinationFile.Exists)
                {
                    destinationFile.Delete();
                    if (Selmenex.Util.Log.IsLevelEnabled(Selmenex.Util.LogLevel.Info))
                    {
                        LOG.Write(Selmenex.Util.LogLevel.Info, "destination file already exists. Removing for new file", null);
                    }
                    System.IO.File.Move(file.FullName, destinationFile.FullName);
                }
            }
            return isRetrieved;
        }

        private FtpWebRequest connect()
        {
            return mClient;
        }

        private void disconnect()
        {
        }
    }
}
