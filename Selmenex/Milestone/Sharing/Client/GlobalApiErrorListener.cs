using System;
using System.Diagnostics.CodeAnalysis;
using Selmenex.Commons.Service;
using VideoOS.Platform;

namespace Selmenex.Milestone.Sharing.Client
{
    /// <summary>
    /// Handles the Sharing listener AppException
    /// </summary>
    public class GlobalApiErrorListener : IApiErrorListener
    {
        /// <summary>
        /// The hub is stored but not read anywhere in this class, so this suppression keeps the
        /// code-analysis unused-field warning quiet.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823", Justification = "Needed to take future actions.")]
        private ShareSidePanelPlugin hub;

        /// <summary>
        /// The primary constructor for the GlobalApiErrorListener class
        /// </summary>
        public GlobalApiErrorListener(ShareSidePanelPlugin hub)
            : base()
        {
            this.hub = hub;
        }

        #region IApiErrorListener Members

        /// <summary>
        /// Handle an AppException event message that was heard.
        /// <param name="type">The Int type of error</param>
        /// <param name="message">The string message to report</param>
        /// <param name="serviceException">The exception on error</param>
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303", Justification = "used for logging")]
        [SuppressMessage("Microsoft.Naming", "CA2204", Justification = "used for logging")]
        public void OnError(int type, String message, ServiceException serviceException)
        {
            // The first argument marks the entry as an error; a null message or exception
            // concatenates as empty text rather than throwing.
            EnvironmentManager.Instance.Log(true, "Selmenex", "GlobalApiErrorListener heard error Type = " + type + ",\n   Message = " + message + ",\n   Exception = " + serviceException);
        }
        #endregion
    }
}
