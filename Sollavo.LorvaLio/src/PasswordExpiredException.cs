/*
 * ApiException for an expired password, always carrying fixed code 10.
 */
namespace Sollavo.LorvaLio.Exceptions
{
    public class PasswordExpiredException : ApiException
    {
        public PasswordExpiredException(string message) : base(message, 10) {}
    }
}
