using System;

namespace Selmenex.Commons.Session
{
    /// <summary>
    /// Error detail returned by the login server.
    /// </summary>
    [Serializable]
    public class LoginErrorResponse
        {
            /// <summary>
            /// Deserialization needs a public parameterless constructor.
            /// </summary>
            public LoginErrorResponse() { } // Needed for deserialization

                /// <summary>
                /// An unique code for this error.
                /// </summary>
            public String Key{ get; set; }

                /// <summary>
                /// This error's message.
                /// </summary>
            public String Response {get; set;}
        }
}
