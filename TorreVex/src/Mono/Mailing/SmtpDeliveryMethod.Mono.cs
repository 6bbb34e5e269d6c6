/*
 * Lists three mail delivery methods, numbered 0, 1 and 2 in declaration order.
 */
namespace Mono.Mailing
{
    using System.Net.Mail;
    using System.Runtime.CompilerServices;
    using Mono.Mime;

    public enum SmtpDeliveryMethod
    {
        Network,
        SpecifiedPickupDirectory,
        PickupDirectoryFromIis
    }
}
