using System;

namespace Sollavo.TorreVex
{
    /// <summary>
    /// Thrown when the SI Toolkit or the Desktop Toolkit fails to connect to the server
    /// </summary>
    public class ProxyConnectionException : Exception
    {
        /// <summary>
        /// Message used when no message is specified
        /// </summary>
        private const string DEFAULT_MESSAGE = "An error occurred while connecting to the server.";

        /// <summary>
        /// Parameterized constructor
        /// Uses the default message.
        /// </summary>
        /// <param name="innerException">InnerException</param>
        public ProxyConnectionException(Exception innerException) : base(DEFAULT_MESSAGE, innerException) { }
      
        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="message">Error message</param>
        public ProxyConnectionException(string message) : base(message) { }
        
    }
}
