/*
 * Holds the integer error codes that the session listeners pass as the first argument to the
 * session ErrorController's OnError, so a receiver can tell recoverable, socket, keep-alive,
 * validation and parse failures apart by number.
 */
namespace Selmenex.Commons.Service {
    public class CApiErrorListener {
        public const int RECOVERABLE = 0;
        public const int UNRECOVERABLE = 1;
        public const int UNKNOWN = 3;
        public const int SEND_ERROR = 4;
        public const int SERVER_DISCONNECT = 5;
        public const int CONNECTION_RESET_BY_PEER = 6;
        public const int SOCKET_STREAM_FAILURE = 7;
        public const int RECEIVE_ERROR = 8;
        public const int CRITICAL_ERROR_MESSAGE_SOCKET_INTERRUPT = 9;
        public const int KEEP_ALIVE_ERROR = 10;
        public const int KEEP_ALIVE_TIMEOUT_ERROR = 11;
        public const int VALIDATION_FAILURE = 12;
        public const int XML_PARSE_ERROR = 13;
        public const int CONNECTION_FAILURE_DETECTED = 14;
    }
}
