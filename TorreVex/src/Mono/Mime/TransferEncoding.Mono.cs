/*
 * Names transfer encodings: three numbered 0 to 2, plus Unknown fixed at -1.
 */
namespace Mono.Mime
{
    public enum TransferEncoding
    {
        QuotedPrintable,	//ContentEncoding=quoted-printable
        Base64,				//ContentEncoding=base64
        SevenBit,			//ContentEncoding=7bit
        Unknown = -1
    }
}
