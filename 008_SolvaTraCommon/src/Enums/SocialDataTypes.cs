/*
 * Plain enum numbered in declaration order from 0, so Item is 0, Email is 1 and MinevioData is 35.
 * Inserting or reordering members changes the numbers of every member after the change. Names that
 * look alike are still separate values.
 */
namespace SolvaTra.Common.Enums
{
    /// <summary>
    /// The kinds of data the services and searches return.
    /// </summary>
    public enum SocialDataTypes
    {
        Item,
        Email,
        Mail,
        EmailItem,
        ConversationMail,
        TopMessages,
        EmailFirstRecipient,
        EmailFirstRecipientAppoinment,
        Contact,
        MailContact,
        ContactFeed,
        User,
        Attachment,
        AttachmentItem,
        File,
        Doc,
        Document,
        Appointment,
        AppointmentItem,
        Event,
        Task,
        ProducteevTask,
        Project,
        Action,
        Discussion,
        Comment,
        BlogPost,
        Idea,
        Poll,
        Posts,
        Community,
        Communities,
        ListOfCommunities,
        MyCommunities,
        MyGroups,
        MinevioData
    }
}
