using System;

namespace Sollavo.LorvaLio.Exceptions
{
    /// <summary>
    /// An error reported by the data service, with the service's numeric code.
    /// </summary>
    public class ApiException : Exception
    {
        private readonly int m_exceptionCode;

        public ApiException(string message, int exceptionCode) : base(message)
        {
            m_exceptionCode = exceptionCode;
        }

        public int ExceptionCode
        {
            get { return m_exceptionCode; }
        }
    }
}
