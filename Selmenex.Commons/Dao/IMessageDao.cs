/*
 * A single operation that handles one IMessage through execute.
 */
using Selmenex.Commons.Xml.Message;

namespace Selmenex.Commons.Dao {
  public interface IMessageDao {
    void execute(IMessage message);
  }
}
