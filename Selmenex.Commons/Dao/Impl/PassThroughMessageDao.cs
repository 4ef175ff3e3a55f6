/*
 * Fallback DAO whose execute accepts any message, even null, and does nothing.
 */
using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Dao.Impl
{
    public class PassThroughMessageDao : IMessageDao
    {
        public void execute(IMessage message)
        {
            //DO NOTHING
        }

    }
}
