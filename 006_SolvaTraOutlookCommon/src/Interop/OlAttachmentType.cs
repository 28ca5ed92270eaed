/*
 * Attachment kinds, using fixed COM values 1, 4, 5 and 6, with no zero member.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlAttachmentType
    {
        olByReference = 4,
        olByValue = 1,
        olEmbeddeditem = 5,
        olOLE = 6
    }
}
