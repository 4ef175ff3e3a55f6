/*
 * Error callback with an integer type code, a message and a ServiceException.
 */
using System;

namespace Selmenex.Commons.Service {
  public interface IApiErrorListener {
    void OnError(int type, String message, ServiceException serviceException);
  }
}
