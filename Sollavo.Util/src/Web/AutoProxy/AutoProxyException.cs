/*
 * An exception type that carries a message and, optionally, the exception that caused it.
 */
using System;

namespace Sollavo.Util.Web.AutoProxy
{
    public class AutoProxyException : Exception
    {
        public AutoProxyException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception available to callers through InnerException.
        /// </summary>
        public AutoProxyException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
