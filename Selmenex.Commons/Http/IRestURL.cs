/*
 * Exposes a Uri checked by validateUrl and one HttpURLConnection getter per request kind; only
 * getPasswordReset takes content, which is null when omitted.
 */
using Selmenex.Commons.Util;
using System;

namespace Selmenex.Commons.Http {
  public interface IRestURL {
    void validateUrl(string url);
    Uri Url { get; }
    HttpURLConnection getModesURLConnection();
    HttpURLConnection getIWSLoginURLConnection();
    HttpURLConnection getAssignmentInfoConnection();
    HttpURLConnection getValidateConnection();
    HttpURLConnection getLogoutConnection();
    HttpURLConnection getPasswordReset(string content = null);
  }
}
