using Selmenex.Commons.Xml.Message;
using Selmenex.Commons.Session;
using Selmenex.Commons.Xml.Message.Client;
using Selmenex.Commons.Service;

namespace Selmenex.Commons.Xml
{
    public sealed class FileFactory : BaseFactory
    {
        /// <summary>
        /// The trailing dot lets the key be appended directly, for example key "X" resolves
        /// "Selmenex.Commons.Xml.Message.Client.X".
        /// </summary>
        private const string Client_Namespace = "Selmenex.Commons.Xml.Message.Client.";

        private FileFactory() { }

        public static BaseFile getInstance(string key)
        {
            try
            {
                // The key must be a bare class name in the client namespace that derives from
                // BaseFile; otherwise the cast throws InvalidCastException, which is not wrapped.
                return (BaseFile)createClass(Client_Namespace + key);
            }
            catch (ServiceRuntimeException runtimeException)
            {
                // Turns the runtime exception into a ServiceException and keeps the key in the
                // message for diagnosis.
                throw new ServiceException("Error creating a file object for key " + key, runtimeException);
            }
        }
    }
}
