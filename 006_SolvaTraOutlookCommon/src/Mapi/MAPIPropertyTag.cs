/*
 * MAPI property tags. Each tag puts the property ID in the upper 16 bits and the property type in
 * the lower 16 bits; for example, SUBJECT_W = 3604511 = 0x0037001F, which is ID 0x0037 with the
 * Unicode string type 0x001F.
 */
namespace SolvaTra.Outlook.Common.Mapi
{
    /// <summary>
    /// The base type is uint because the TASK_STATUS tags are above int.MaxValue.
    /// </summary>
    public enum MAPIPropertyTag : uint
    {
        SENDER_NAME_W = 203030559u,
        SENDER_EMAIL_ADDRESS_W = 203358239u,
        SENDER_ADDRTYPE_W = 203292703u,
        ATTACHMENT_HIDDEN = 2147352587u,
        ATTACH_CONTENT_ID_W = 923926559u,
        SMTP_ADDRESS = 972947486u,
        STORE_RECORD_KEY = 268042498u,
        EMAIL_ADDRESS = 805503006u,
        MAILBEAT_BOUNCE_SERVER = 1744830494u,
        ATTACH_MIME_TAG_W = 923664415u,
        INTERNET_MESSAGE_ID_W = 271908895u,
        LONGTERM_ENTRYID_FROM_TABLE = 1718616322u,
        SHORTTERM_ENTRYID_FROM_TABLE = 268370178u,
        HASATTACH = 236650507u,
        MESSAGE_DELIVERY_TIME = 235274304u,
        LAST_MODIFICATION_TIME = 805830720u,
        CONVERSATION_INDEX = 7405826u,
        SUBJECT_W = 3604511u,
        /// <summary>
        /// ENTRYID has the same value as SHORTTERM_ENTRYID_FROM_TABLE, so ToString on that value
        /// can return either name.
        /// </summary>
        ENTRYID = 268370178u,
        MESSAGE_CLASS_W = 1703967u,
        TRANSPORT_MESSAGE_HEADERS_W = 8192031u,
        DISPLAY_NAME_W = 805371935u,
        /// <summary>
        /// All the TASK_STATUS tags share type 0x0003 but have IDs of 0x8000 and above. These are
        /// named-property IDs, which MAPI maps per store, so each store gives a different tag.
        /// </summary>
        TASK_STATUS = 2149908483u,
        TASK_STATUS_O2007 = 2157445123u,
        TASK_STATUS_INTERNETMAIL = 2148663299u,
        TASK_STATUS_PST_FILE_O2013 = 2149515267u,
        TASK_STATUS_PST_FILE_O2010 = 2149449731u,
        TASK_STATUS_PST_FILE_O2007 = 2149384195u
    }
}
