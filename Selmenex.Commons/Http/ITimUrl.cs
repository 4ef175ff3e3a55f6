/*
 * Returns an HttpURLConnection for the given request content.
 */
using Selmenex.Commons.Util;

namespace Selmenex.Commons.Http {
  public interface ITimUrl {
    HttpURLConnection getTimConnection(string requestContent);
  }
}
