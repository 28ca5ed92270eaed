/*
 * Enumerates a fixed set of keys, one per text, covering message header labels and several
 * phone-style reply and forward phrases.
 */
namespace SolvaTra.Outlook.Html.Utilities
{
    internal enum LocalizedTexts
    {
        From,
        To,
        Sent,
        Date,
        Subject,
        ReplyTo,
        CC,
        When,
        Where,
        Importance,
        iPhoneOn,
        iPhoneAt,
        iPhoneWroteAfterEmail,
        iPhoneWroteBeforeEmail,
        iPhoneForwardHeader,
    }
}
