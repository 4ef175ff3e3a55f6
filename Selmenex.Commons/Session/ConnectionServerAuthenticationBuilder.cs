/*
 * Collects the URL factory, requested role and credentials as settable properties and passes them
 * unchanged to the internal ConnectionServerAuthentication constructor.
 */
using Selmenex.Commons.Http;

namespace Selmenex.Commons.Session
{
	public class ConnectionServerAuthenticationBuilder
    {
        public IRestURL Url { get; set; }

        public Role RequestedRole { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        internal ConnectionServerAuthentication createConnectionServerAuthentication()
		{
			return new ConnectionServerAuthentication(Username, Password, Url, RequestedRole);
		}
	}
}
