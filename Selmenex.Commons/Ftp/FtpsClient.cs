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

        private const int BUFFER_SIZE = 8192;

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
                // The file goes under its own name into the user's folder on the server.
                FtpWebRequest client = connect(file.Name, WebRequestMethods.Ftp.UploadFile);
                outputStream = file.OpenRead();
                FtpCopyStreamShareImpl progress = new FtpCopyStreamShareImpl(file.FullName, incidentFile, fileProgress);
                using (Stream ftpStream = client.GetRequestStream())
                {
                    copy(outputStream, ftpStream, outputStream.Length, progress.bytesTransferred);
                }
                using (FtpWebResponse response = (FtpWebResponse)client.GetResponse())
                {
                    isReceived = response.StatusCode == FtpStatusCode.ClosingData;
                }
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
                // The server names the file's place for this download in its Location.
                FtpWebRequest client = connect(incidentFile.Location, WebRequestMethods.Ftp.DownloadFile);
                outputStream = file.OpenWrite();
                FtpCopyStreamRetrieveImpl progress = new FtpCopyStreamRetrieveImpl(incidentFile, fileProgress);
                using (FtpWebResponse response = (FtpWebResponse)client.GetResponse())
                using (Stream ftpStream = response.GetResponseStream())
                {
                    copy(ftpStream, outputStream, response.ContentLength, progress.bytesTransferred);
                }
                isRetrieved = true;
            }
            catch (Exception e)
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
                // A finished download replaces an existing destination file, or takes its place.
                if (isRetrieved)
                {
                    if (destinationFile.Exists)
                    {
                        destinationFile.Delete();
                        if (Selmenex.Util.Log.IsLevelEnabled(Selmenex.Util.LogLevel.Info))
                        {
                            LOG.Write(Selmenex.Util.LogLevel.Info, "destination file already exists. Removing for new file", null);
                        }
                    }
                    System.IO.File.Move(file.FullName, destinationFile.FullName);
                }
            }
            return isRetrieved;
        }

        /// <summary>
        /// A request for one transfer of a file on the server, signed in as the user the address
        /// names, with the password of the registration and the explicit FTPS the constructor set.
        /// The control connection closes once the transfer ends.
        /// </summary>
        private FtpWebRequest connect(string path, string method)
        {
            bool enableSsl = mClient.EnableSsl;
            mClient = (FtpWebRequest)(WebRequest.Create(new Uri(mUrl, path)));
            mClient.EnableSsl = enableSsl;
            mClient.Credentials = new NetworkCredential(Uri.UnescapeDataString(mUrl.UserInfo), mPassword);
            mClient.Method = method;
            mClient.KeepAlive = false;
            return mClient;
        }

        /// <summary>
        /// Closes what a transfer that failed part way left open; after a finished one it does nothing.
        /// </summary>
        private void disconnect()
        {
            mClient.Abort();
        }

        /// <summary>
        /// Copies the stream in blocks and reports each block with the running total.
        /// </summary>
        private static void copy(Stream source, Stream destination, long streamSize, Action<long, int, long> bytesTransferred)
        {
            byte[] buffer = new byte[BUFFER_SIZE];
            long totalTransferred = 0;
            int count;
            while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, count);
                totalTransferred += count;
                bytesTransferred(totalTransferred, count, streamSize);
            }
        }
    }
}
