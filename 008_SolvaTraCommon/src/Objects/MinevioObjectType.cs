/*
 * Typed enum whose values are the numeric codes in MinevioObjectTypes, so casting between the two
 * keeps the number.
 */
namespace SolvaTra.Common.Objects
{
    public enum MinevioObjectType
    {
        Discussion = MinevioObjectTypes.Discussion,
        User = MinevioObjectTypes.PERSON,
        MinevioContainer = MinevioObjectTypes.Container,
        Document = MinevioObjectTypes.Document,
        Comment = MinevioObjectTypes.Comment,
        DirectMessage = MinevioObjectTypes.DirectMessage,
        Group = MinevioObjectTypes.Group
    }
}
