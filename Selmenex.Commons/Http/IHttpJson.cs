/*
 * Builds a JSON request string from a command and a JObject; put takes a body and returns an
 * untyped object.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Selmenex.Commons.Http {
  public interface IHttpJson {
    string createJSONRequestString(String command, JObject argument);
    object put(String body);
  }
}
