using System;
using Sollavo.TorreVex.DataModel;

namespace Sollavo.TorreVex
{
    /// <summary>
    /// Args for the events of CleanupHelper
    /// </summary>
    public class CleanUpHelperEventArgs : EventArgs
    {
        /// <summary>
        /// Both values are stored as given; a null message is accepted and passed on to handlers
        /// unchanged.
        /// </summary>
        public CleanUpHelperEventArgs(string message, MessageType severity)
        {
            this.Message = message;
            this.Severity = severity;
        }
        /// <summary>
        /// Message text
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Severity or priority of the message
        /// </summary>
        public MessageType Severity { get; set; }
    }
}
