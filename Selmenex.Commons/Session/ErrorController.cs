using Selmenex.Commons.Service;
using System;

namespace Selmenex.Commons.Session
{
    /// <summary>
    /// <para>
    /// Forwards errors to the client's error listener and to the reconnect listener. If the reconnect listener
    /// fails to validate the session with the ConnectionServer, the session is shut down.
    /// </para>
    /// </summary>
    public class ErrorController : IApiErrorListener
    {
        private IInternalSession mSession;
        private IApiErrorListener mClientApiErrorListener;
        private ReconnectSessionListener mReconnectSessionListener = null;

        internal ErrorController(IInternalSession session, IApiErrorListener clientApiErrorListener) {
            try {
                //session is being used for the logout
                this.mSession = session;
                this.mClientApiErrorListener = clientApiErrorListener;
                // Needs the session's Connection, so a session without ConnectionInfo fails here
                // with ServiceRuntimeException.
                this.mReconnectSessionListener = new ReconnectSessionListener(session, this.mSession.Connection.ConnectionServerUrl);
            } catch (Exception e) {
                //This is an unrecoverable object, if no ErrorController exists the API is borked, UNACCEPTABLE need to stop this application
                //This seems odd to throw a RuntimeException here, but without an ErrorController, the client would have no control.
                throw new ServiceRuntimeException("Error when trying to create the ErrorController can not run without this Controller please check your configuration!", e);
            }
        }

        /// <summary>
        /// <para>
        /// This method:
        /// <para>
        /// *  If there is an exception when talking directly to the connection server, and the client web session
        ///    is invalid, publish a message to indicate need for local shutdown</para>
        /// 
        /// * Packages up an error to the client using IApiErrorListener - requirement b169575.1.2.3</para>
        /// 
        /// the Client API also has an object of type IApiErrorListener. This object is stored within the
        /// API and registered at startup as described in ConnectionInfo. Different objects in the API will
        /// invoke clientApiErrorListener.OnError() to alert the client of errors, requirement b169575.1.2.3
        ///</para>
        ///
        /// NOTE: THIS METHOD REQUIRES ALL OTHER THREADS TO BE STOPPED IN ORDER TO CLEANLY REMOVE THE EPSWSESSION.
        /// </summary>
        /// <param name="type">The type of error being reported - some classification, user defined. E.g. ApiErrorContext.SOCKET_IO_EXCEPTION</param>
        /// <param name="message">Message describing the error</param>
        /// <param name="serviceException">Exception raised or encapsulating the error</param>
        /// <exception cref="ServiceException"> is thrown if the client web session is invalid (as described above)</exception>
        public void OnError(int type, string message, ServiceException serviceException) {
            if (this.mClientApiErrorListener != null) {
                // The client listener is always told first, so it sees the error even when the
                // reconnect check then shuts the session down.
                mClientApiErrorListener.OnError(type, message, serviceException);
            }

            try {
                // An exception from this call means the session could not be validated; the catch
                // below treats that as fatal.
                mReconnectSessionListener.onError(type, message, serviceException);
            } catch (Exception e) {
                // After cleanup has nulled the session's ErrorController, this is skipped, so
                // teardown is not re-triggered.
                if (this.mSession != null && this.mSession.ErrorController != null) {
                    string errorMessage = "Could not reach Connection server to validate session!";
                    // Reporting through itself would call OnError again and could loop, so the
                    // failure is only logged as fatal.
                    if (this.mSession.ErrorController == this)
                    {
                        // LOG is static and only set by the EPSWSession constructor, which runs
                        // before any ErrorController exists.
                        EPSWSession.LOG.Fatal(errorMessage, e);
                    } else
                    {
                        this.mSession.ErrorController.OnError(CApiErrorListener.VALIDATION_FAILURE, errorMessage, new ServiceException(errorMessage, e));
                    }
                    // Shuts the session down with INVALID_SESSION, which also fires OnDisconnect
                    // on the session listener.
                    this.mSession.internalShutdown(DisconnectReason.INVALID_SESSION, errorMessage);
                }
            }
        }
    }
}
