/*
 * Keys for post properties: discussion settings, folder, recipients, reply and root item
 * references, tags, sender and converted-mail data. Without explicit values, members number from
 * zero in declaration order, so reordering changes them.
 */
namespace EltaRel.Components.Post
{
    enum PostPropertyNames
    {
        DiscussionType,
        ServiceProviderId,
        MarkAsQuestion,
        DiscussionVisibilityType,
        FolderId,
        FolderName,
        PrivateRecipients,
        IsCopyItem,

        ReplyItemId,
        ReplyItemType,

        RootItemId,
        RootItemType,

        ReplyBrowseId,
        JReplyObj,

        PlaceCategories,
        Tags,
        Recipients,
        NotifyRecipients,
        Sender,
        MessageId,

        ConvertedMailEntryId,
        ConvertedMailGuid,
        ConvertedMailBody

    }
}
