/*
 * Login-failure exception whose constructors all reach the base (message, code) constructor, using
 * code 6 unless a code is given.
 */
namespace Sollavo.LorvaLio.Exceptions
{
    public class AuthenticationException : ApiException
    {
        /// <summary>
        /// Chains through the one-argument constructor, so it also gets code 6.
        /// </summary>
        public AuthenticationException() : this("Incorrect login details supplied")
        {
        }

        public AuthenticationException(string message) : base(message, 6)
        {

        }

        public AuthenticationException(string message, int exceptionCode) : base(message, exceptionCode)
        {
        }
    }
}
