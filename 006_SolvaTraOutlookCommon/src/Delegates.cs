/*
 * Callback and predicate delegate types, both taking one item as an untyped object.
 */
namespace SolvaTra.Outlook.Common
{
    public delegate void ContextMenuButtonClicked(object item);
    public delegate bool ContextMenuButtonPredicate(object item);
}
