using System;
using Selmenex.Commons.Service;

namespace Selmenex.Commons.Session {
    [Serializable]
    public class IncidentException : ErrorCodeException {
        public IncidentException(string message, int code) : base(message, code) {
        }

        public IncidentException(string message, Exception cause, int code) :
                base(message, code, cause) {
        }

        /// <summary>
        /// Cause-only form: the base receives a null message along with the code.
        /// </summary>
        public IncidentException(Exception cause, int code) : base(null, code, cause) {
        }
    }
}
