/*
 * Reads the VPN CLI's console output one line at a time and turns recognised text into callbacks:
 * readiness goes to the ICliReadyListener, every other event to the IVpnCliApiListener. run blocks
 * the calling thread until the stream ends or an IOException stops it. Each line is matched by
 * substring against fixed markers in a first-match-wins chain, so the order of the tests decides
 * which callback fires. A line identical to the previous nonempty line is skipped, which also
 * suppresses repeated events.
 */
using System;
using Selmenex.Util;
using Selmenex.Vpn.Controller;
using System.Net;
namespace Selmenex.Vpn.Controller.Process
{


	/// <summary>
	/// This class heavily relies on string literals matching the strings from the VPN CLI.
	/// This is inherently brittle, but should be fine for the initial release.
	/// </summary>
	class CliOutputParser 
	{
		/// <summary>
		/// Tested first, so any line containing "(version" goes to onVersionAnnounced even when it
		/// also holds another marker.
		/// </summary>
		private const string VERSION_ANNOUNCED = "(version";
		private const string REGISTERED_WITH_SUBSYSTEM = "registered with local VPN subsystem.";
		private const string CONNECTED = "notice: Connected to";
		private const string DISCONNECTED = "Disconnected";
		private const string RECONNECTING = "Reconnecting";
		private const string CONNECTING = "Connecting"; 
		private const string LOGIN_REQUEST = "Please enter your username and password";
		private const string LOGIN_FAILED = "Login failed.";
		private const string DOWNLOADING_UPDATE = "Downloading AnyConnect Secure Mobility Client";
		private const string UPDATE_IN_PROGRESS = "Upgrade in progress.";
		private const string APPLICATION_QUIT = "goodbye...";
		private const string ERROR_ALREADY_RUNNING = "error: Connect not available. Another AnyConnect application is running";
		private const string ERROR_NOT_AVAILABLE = "error: VPN Service not available";
		private const string ERROR_CONNECTION_FAILED = "error: Connection attempt failed. Please try again";
		private const string ERROR_NO_GATEWAY = "error: Cannot connect to this gateway.";
		/// <summary>
		/// A prefix of the four specific error markers, so it is tested after them as a catch-all.
		/// </summary>
		private const string ERROR_GENERAL = "error:";
		/// <summary>
		/// Tested after ERROR_GENERAL, so a line that also contains "error:" is reported as
		/// GENERAL_ERROR instead.
		/// </summary>
		private const string ERROR_AUTHENTICATION_TIMEOUT = "Your connection to the secure gateway has been suspended longer than the allotted time limit. A new connection is necessary, which requires re-authentication.";
	    /// <summary>
	    /// Lines containing this text are still parsed but are not trace-logged.
	    /// </summary>
	    private const string PASSWORD = "Password:";
        private const string CLIENT_IPv4 = "Client Address (IPv4):";
        private const string CLIENT_IPv6 = "Client Address (IPv6):";
        private const string SERVER_IP = "Server Address:";
		
		private static Log LOG;
		
		private System.IO.StreamReader mInputStream;
		private IVpnCliApiListener mVpnCliApiListener;
		private ICliReadyListener mReadyListener;
		//  maintained as a simple way to avoid logging the same line repeatedly
		private String mLastLoggedLine = null;
		
		internal CliOutputParser(System.IO.StreamReader inputStream, IVpnCliApiListener vpnCliApiListener, ICliReadyListener cliReadyListener)
		{
			this.mInputStream = inputStream;
			this.mVpnCliApiListener = vpnCliApiListener;
			this.mReadyListener = cliReadyListener;
			if (LOG == null)
				LOG = LogFactory.Create("CliOutputParser", LogFactory.CreateType);
		}
		/// <summary>
		/// Used only to label trace output in run.
		/// </summary>
		public string Name { get; set; }

		public void run() 
		{
			try 
			{
				string line = null;

				// ReadLine returns null at end of stream, which ends the loop normally and logs
				// the closing message.
				while ((line = mInputStream.ReadLine()) != null) 
				{
					// Blank lines and the bare "VPN> " prompt are dropped before parsing, so they
					// neither fire callbacks nor reset mLastLoggedLine.
					if ((string.IsNullOrWhiteSpace(line) == false) && (line != "VPN> "))
					{
						if (!line.Contains(PASSWORD))
						{
							LOG.Trace(string.Format("line from {0}: {1}", Name, line), null);
						}
						parseVpnCliOutput(line);
					}
				}

				LOG.Write(LogLevel.Info, "VPN CLI parser closing", null);
			} 
			catch (System.IO.IOException e) 
			{
				// An IOException whose message contains "Stream closed" is logged at Info as an
				// ordinary shutdown, and any other IOException at Warning; either way run returns
				// without rethrowing, while other exception types propagate.
				if (e.Message.Contains("Stream closed"))
				{
					LOG.Write(LogLevel.Info, "VPN CLI parser stream closed", null);
				}
				else
				{
					LOG.Write(LogLevel.Warning, "Error while attempting to parser VPN CLI output: " + this, e);		
				}
			}
		}

		private void parseVpnCliOutput(String line) 
		{
			if (!string.IsNullOrEmpty(line))
			{
				// Example: two consecutive "Disconnected" lines fire onDisconnected once, but
				// "Disconnected", "Connecting", "Disconnected" fires it twice.
				if (!String.Equals(line, mLastLoggedLine))
				{
					if (line.Contains(VERSION_ANNOUNCED)) 
					{
						// For a line containing "(version abc)" this yields "abc"; without a
						// closing parenthesis after it, the listener receives null.
						string version = substringBetween(line, "(version ", ")");
						mVpnCliApiListener.onVersionAnnounced(version);
					} 
					else if (line.Contains(REGISTERED_WITH_SUBSYSTEM)) 
					{
						// The registration line is the only signal of readiness, and it goes to
						// the ready listener rather than the API listener.
						mReadyListener.onCliReady();
					} 
					else if (line.Contains(LOGIN_REQUEST)) 
					{
						mVpnCliApiListener.onLoginRequested();
					} 
					else if (line.Contains(CONNECTED)) 
					{
						mVpnCliApiListener.onConnected();
					} 
					else if (line.Contains(CONNECTING)) 
					{
						mVpnCliApiListener.onConnecting();
					} 
					else if (line.Contains(DISCONNECTED)) 
					{
						mVpnCliApiListener.onDisconnected();
					} 
					else if (line.Contains(RECONNECTING)) 
					{
						mVpnCliApiListener.onReconnecting();
					} 
					else if (line.Contains(DOWNLOADING_UPDATE)) 
					{
						mVpnCliApiListener.onDownloadingUpdate();
					} 
					else if (line.Contains(UPDATE_IN_PROGRESS)) 
					{
						mVpnCliApiListener.onPerformingUpdate();
					} 
					else if (line.StartsWith(APPLICATION_QUIT)) 
					{
						mVpnCliApiListener.onQuit();
					} 
					else if (line.Contains(LOGIN_FAILED)) 
					{
						mVpnCliApiListener.onLoginFailed();
					} 
					else if (line.Contains(ERROR_ALREADY_RUNNING)) 
					{
						mVpnCliApiListener.onError(VpnError.VPN_ALREADY_RUNNING);
					} 
					else if (line.Contains(ERROR_NOT_AVAILABLE)) 
					{
						mVpnCliApiListener.onError(VpnError.VPN_NOT_AVAILABLE);
					} 
					else if (line.Contains(ERROR_CONNECTION_FAILED)) 
					{
						mVpnCliApiListener.onError(VpnError.VPN_FAILED_TRY_AGAIN);
					} 
					else if (line.Contains(ERROR_NO_GATEWAY)) 
					{
						mVpnCliApiListener.onError(VpnError.VPN_NO_GATEWAY);
					} 
					else if (line.Contains(ERROR_GENERAL)) 
					{
						mVpnCliApiListener.onError(VpnError.GENERAL_ERROR);
					} 
					else if (line.Contains(ERROR_AUTHENTICATION_TIMEOUT)) 
					{
						mVpnCliApiListener.onError(VpnError.VPN_AUTHENTICATION_TIMEOUT);
					}
                    else if (line.Contains(CLIENT_IPv4))
                    {
                        int x = line.IndexOf(CLIENT_IPv4);
                        IPAddress addr4;
                        if (IPAddress.TryParse(line.Substring(x + CLIENT_IPv4.Length).Trim(), out addr4))
                        {
                            mVpnCliApiListener.ClientIPv4 = addr4;
                        }
                    }
                    else if (line.Contains(CLIENT_IPv6))
                    {
                        int x = line.IndexOf(CLIENT_IPv6);
                        IPAddress addr6;
                        if (IPAddress.TryParse(line.Substring(x + CLIENT_IPv6.Length).Trim(), out addr6))
                        {
                            mVpnCliApiListener.ClientIPv6 = addr6;
                        }
                    }
                    else if (line.Contains(SERVER_IP))
                    {
                        int x = line.IndexOf(SERVER_IP);
                        IPAddress addr;
                        if (IPAddress.TryParse(line.Substring(x + SERVER_IP.Length).Trim(), out addr))
                        {
                            // The server address is parsed in the same way but delivered through a
                            // method call instead of a setter.
                            mVpnCliApiListener.OnServerIP(addr);
                        }
                    }
				}
				
				// Recorded after the comparison for every nonempty line, whether or not it was
				// recognised.
				mLastLoggedLine = line;
			}
		}

		public override string ToString()
		{
			return "CliOutputParser{" +
				"mInputStream=" + this.mInputStream +
				", mVpnCliApiListener=" + this.mVpnCliApiListener +
				", mLastLoggedLine='" + this.mLastLoggedLine + '\'' +
				", mReadyListener=" + this.mReadyListener +
				'}';
		}

		/// <summary>
		/// Returns the text between the first preString and the next postString after it, or null
		/// when either is missing; ("a(version x)b", "(version ", ")") gives "x".
		/// </summary>
		private string substringBetween(string basis, string preString, string postString)
		{
			int iIndex = basis.IndexOf(preString);

			if (iIndex >= 0) 
			{
				iIndex += preString.Length;
				// Searching from the end of preString keeps a postString that appears before or
				// inside it from matching.
				int eIndex = basis.IndexOf(postString, iIndex);
				if (eIndex >= 0) 
				{
					return basis.Substring(iIndex, eIndex - iIndex);
				}
			}
			return null;
		}
	}
}
