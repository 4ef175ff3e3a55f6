/*
 * Carries an FTP URI and password received as a message, with equality and hashing based on both
 * values.
 */
namespace Selmenex.Commons.Xml.Message.Client
{
	public class FtpAddrReceived : IMessage {
	    public string FtpUri { get; set; }

	    public string Password { get; set; }

	    public MessageType getMessageType() {
		    return MessageType.G_FTP_ADDR_RECEIVED;
	    }

	    /// <summary>
	    /// Equal when FtpUri and Password are equal as strings, with null matching only null.
	    /// </summary>
	    public override bool Equals(object o) {
		    if (this == o) return true;

		    if (!(o is FtpAddrReceived)) return false;

		    FtpAddrReceived that = (FtpAddrReceived) o;

		    if (FtpUri != that.FtpUri) return false;
		    return Password == that.Password;
	    }

	    /// <summary>
	    /// Combines as 31 * hash(FtpUri) + hash(Password), with null counted as 0, so equal
	    /// instances hash alike; both null gives 0.
	    /// </summary>
	    public override int GetHashCode() {
		    int result = FtpUri != null ? FtpUri.GetHashCode() : 0;
		    result = 31 * result + (Password != null ? Password.GetHashCode() : 0);
		    return result;
	    }

	    public override string ToString() {
		    return "FtpAddrReceived{" +
				    "mFtpUri='" + FtpUri + '\'' +
				    " password='" + Password + '\'' +
				    '}';
	    }
    }
}
