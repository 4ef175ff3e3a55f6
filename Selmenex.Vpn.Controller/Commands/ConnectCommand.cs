/*
 * Sends a connect instruction carrying the server URL from its settings to the VPN CLI. Two
 * ConnectCommand objects compare equal when their settings are equal.
 */
using System.IO;
using Selmenex.Vpn.Controller;
using Selmenex.Vpn.Controller.Commands;

namespace Selmenex.Vpn.Controller.Commands 
{
	class ConnectCommand : AbstractCommand
	{
		private readonly VpnConnectionSettings mVpnConnectionSettings;

		internal ConnectCommand(VpnConnectionSettings vpnConnectionSettings) {
			this.mVpnConnectionSettings = vpnConnectionSettings;
		}

		public override bool execute(System.IO.StreamWriter vpnCliOutputStream) {
			// For Url "vpn.example" the line written is "connect vpn.example"; null settings throw
			// a NullReferenceException here.
			return this.executeCliCommand("connect " + this.mVpnConnectionSettings.Url, vpnCliOutputStream);
		}

		public override CommandType getCommandType() 
		{
			return CommandType.CONNECT;
		}

		public override bool Equals(object o) {
			if (this == o) return true;
			
			ConnectCommand that = o as ConnectCommand;
			return (that != null && 
				        (mVpnConnectionSettings != null ? mVpnConnectionSettings.Equals(that.mVpnConnectionSettings) : that.mVpnConnectionSettings == null));
		}

		/// <summary>
		/// Consistent with Equals: equal settings give equal hash codes, and null settings hash to
		/// 0.
		/// </summary>
		public override int GetHashCode() {
			return mVpnConnectionSettings != null ? mVpnConnectionSettings.GetHashCode() : 0;
		}
	}
}
