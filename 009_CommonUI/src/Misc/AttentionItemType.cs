/*
 * Kinds of notice an AttentionItem shows, each with its own colour.
 */
namespace CommonUI.Misc
{
    public enum AttentionItemType
    {
        Info,
        Warning,
        Error
    }
}
