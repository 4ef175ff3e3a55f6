/*
 * Returns an IMessageDao chosen by a MessageType.
 */
using Selmenex.Commons.Xml;

namespace Selmenex.Commons.Dao {
  public interface IMessageFactoryDao {

    IMessageDao createMessageDao(MessageType messageType);
  }
}
