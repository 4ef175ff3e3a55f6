// Part of the interoperability server stand-in (see Program.cs): the FTPS server the clients share
// files through. It runs vsftpd (Debian's package, run as root) on loopback with explicit TLS, a
// self-signed certificate made at its first start and trusted for Mono (cert-sync --user), and
// signs users in with the gateway passwords the stand-in hands out (PAM, pam_pwdfile). Each user
// has a folder of its own under the server's folder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace Selmenex.Stubs.InteropServer
{
    public class FtpServer : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "selmenex-ftp-" + Guid.NewGuid().ToString("N"));
        private readonly string mPamService = "selmenex-ftp-" + Guid.NewGuid().ToString("N");
        private readonly Dictionary<string, string> mHashes = new Dictionary<string, string>();
        private readonly Process mProcess;

        public FtpServer(IPAddress address, int port, IEnumerable<string> users)
        {
            Port = port != 0 ? port : FreePort(address);
            string certificate = Certificate(address);
            Directory.CreateDirectory(Path.Combine(mFolder, "empty"));
            foreach (string user in users) Directory.CreateDirectory(Folder(user));
            Run("chmod", "-R 777 " + Path.Combine(mFolder, "users"));
            File.WriteAllText(Passwords, "");
            File.WriteAllText(PamFile, "auth required pam_pwdfile.so pwdfile=" + Passwords + "\naccount required pam_permit.so\n");
            string config = Path.Combine(mFolder, "vsftpd.conf");
            File.WriteAllLines(config, new[]
            {
                "listen=YES", "listen_address=" + address, "listen_port=" + Port, "background=NO",
                "anonymous_enable=NO", "local_enable=YES", "write_enable=YES", "local_umask=022",
                "guest_enable=YES", "guest_username=ftp", "virtual_use_local_privs=YES",
                "user_sub_token=$USER", "local_root=" + Path.Combine(mFolder, "users", "$USER"),
                "pam_service_name=" + mPamService, "secure_chroot_dir=" + Path.Combine(mFolder, "empty"),
                "seccomp_sandbox=NO", "isolate=NO", "isolate_network=NO", "xferlog_enable=NO", "pasv_address=" + address,
                "ssl_enable=YES", "rsa_cert_file=" + certificate, "rsa_private_key_file=" + Path.ChangeExtension(certificate, ".key"),
                "force_local_logins_ssl=YES", "force_local_data_ssl=YES", "require_ssl_reuse=NO",
                "strict_ssl_read_eof=NO", "ssl_ciphers=HIGH",
            });
            mProcess = Process.Start(new ProcessStartInfo("vsftpd", config) { UseShellExecute = false });
            // Ready once it accepts a connection.
            SpinWait.SpinUntil(() =>
            {
                try { using (new TcpClient(address.ToString(), Port)) return true; }
                catch (SocketException) { return false; }
            }, 10000);
        }

        public int Port { get; }

        /// <summary>
        /// The folder a user's FTP session sees as its root.
        /// </summary>
        public string Folder(string user)
        {
            return Path.Combine(mFolder, "users", user);
        }

        private string Passwords => Path.Combine(mFolder, "passwd");

        private string PamFile => Path.Combine("/etc/pam.d", mPamService);

        /// <summary>
        /// From now on the user signs in with this password.
        /// </summary>
        public void SetPassword(string user, string password)
        {
            lock (mHashes)
            {
                mHashes[user] = Marshal.PtrToStringAnsi(crypt(password, "$6$" + Guid.NewGuid().ToString("N").Substring(0, 16) + "$"));
                File.WriteAllLines(Passwords, mHashes.Select(h => h.Key + ":" + h.Value));
            }
        }

        [DllImport("libcrypt.so.1")]
        private static extern IntPtr crypt(string key, string salt);

        /// <summary>
        /// The server's certificate for its address (and its key beside it), made once for this
        /// account; a subject of its own keeps it apart from any other in the trust store.
        /// </summary>
        private static string Certificate(IPAddress address)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "selmenex-stubs");
            string certificate = Path.Combine(folder, "ftp-" + address + ".pem");
            if (!File.Exists(certificate))
            {
                Directory.CreateDirectory(folder);
                Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /O=stand-in-" + Guid.NewGuid().ToString("N") + "/CN=" + address + " -addext subjectAltName=IP:" + address + " -keyout "
                    + Path.ChangeExtension(certificate, ".key") + " -out " + certificate);
            }
            Run("cert-sync", "--user --quiet " + certificate);
            return certificate;
        }

        private static void Run(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
        }

        private static int FreePort(IPAddress address)
        {
            var listener = new TcpListener(address, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            if (!mProcess.HasExited) mProcess.Kill();
            mProcess.WaitForExit();
            File.Delete(PamFile);
            Directory.Delete(mFolder, true);
        }
    }
}
