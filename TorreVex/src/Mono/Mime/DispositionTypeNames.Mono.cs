/*
 * Holds two disposition type names as compile-time string constants.
 */
namespace Mono.Mime
{
    public static class DispositionTypeNames
    {
        public const string Attachment = "attachment";
        public const string Inline = "inline";
    }
}
