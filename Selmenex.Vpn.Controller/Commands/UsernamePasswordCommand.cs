/*
 * Answers the CLI's login prompt by writing the username and then the password as two separate
 * lines. AbstractCommand recognises this type and logs a fixed message in place of either
 * credential.
 */
using Selmenex.Vpn.Controller;
using Selmenex.Vpn.Controller.Commands;

namespace Selmenex.Vpn.Controller.Commands 
{
	class UsernamePasswordCommand : AbstractCommand 
	{
		private readonly VpnConnectionSettings mSettings;

		internal UsernamePasswordCommand(VpnConnectionSettings vpnConnectionSettings) {
			this.mSettings = vpnConnectionSettings;
		}

		public override bool execute(System.IO.StreamWriter vpnCliOutputStream) {
			// The && skips writing the password when writing the username fails.
			return this.executeCliCommand(this.mSettings.Username, vpnCliOutputStream) && this.executeCliCommand(this.mSettings.Password, vpnCliOutputStream);
		}

		public override CommandType getCommandType() {
			return CommandType.USERNAME_PASSWORD;
		}

		public override bool Equals(object o) {
			if (this == o) return true;

			UsernamePasswordCommand that = o as UsernamePasswordCommand;
			// Equality here depends on settings identity, not on the settings' own Equals.
			return that != null && ReferenceEquals(mSettings, that.mSettings);
		}

		public override int GetHashCode() {
			return mSettings != null ? mSettings.GetHashCode() : 0;
		}
	}
}
