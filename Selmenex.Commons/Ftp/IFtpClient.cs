/*
 * onRegister receives an FtpAddrReceived message; sendFile and retrieveFile move a file between a
 * local FileInfo and an IncidentFile, report through IFileProgress and return a bool.
 */
using Selmenex.Commons.Data;
using Selmenex.Commons.Xml.Message.Client;
using System.IO;

namespace Selmenex.Commons.Ftp {
  public interface IFtpClient {
    void onRegister(FtpAddrReceived ftpAddr);
    bool sendFile(FileInfo file, IncidentFile incidentFile, IFileProgress fileProgress);
    bool retrieveFile(IncidentFile incidentFile, FileInfo destinationFile, IFileProgress fileProgress);
  }
}
