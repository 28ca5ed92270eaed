/*
 * Message body formats, numbered implicitly from 0 (unspecified) to 3 (rich text).
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlBodyFormat
    {
        olFormatUnspecified,
        olFormatPlain,
        olFormatHTML,
        olFormatRichText
    }
}
