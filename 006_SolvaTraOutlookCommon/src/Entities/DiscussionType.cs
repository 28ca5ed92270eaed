/*
 * Discussion kinds with implicit values 0 to 4, so Public is the default value.
 */
namespace SolvaTra.Outlook.Common.Entities
{
    public enum DiscussionType
    {
        Public,
        Private,
	   ReplyFromPreview,
	   ConvertEmail,
	   Announcement
    }
}
