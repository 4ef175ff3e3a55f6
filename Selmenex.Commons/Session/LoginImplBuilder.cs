/*
 * Collects the settings for a LoginImpl through write-only properties and creates it in
 * createLoginImpl. A property left unset is passed on as null, or as Role's default value.
 */
using System.Collections.Generic;
using Selmenex.Commons.Listeners;
using Selmenex.Commons.Service;
using Selmenex.Commons.Xml;

namespace Selmenex.Commons.Session
{
    public class LoginImplBuilder : ILoginBuilder
    {
        public Role Role{private get; set; }
        public IApiErrorListener ApiErrorListener {private get; set; }
        public List<IXmlMessageEventListener> InitialMessageListeners{private get; set; }
        public ISessionListener SessionListener { private get; set; }

        public ILogin createLoginImpl()
        {
            return new LoginImpl(Role, ApiErrorListener, InitialMessageListeners, SessionListener);
        }
    }
}
