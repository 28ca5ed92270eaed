using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// The object type numbers of the service's items as the add-in tells them apart; the ones the
    /// service also names in MinevioObjectTypes have the same numbers.
    /// </summary>
    public enum SonarType
    {
        Thread = MinevioObjectTypes.Discussion,
        Post = MinevioObjectTypes.Blogpost,
        Comment = MinevioObjectTypes.Comment,
        Message = MinevioObjectTypes.DirectMessage,
        Status = 1464,
        PollQuestion = 18,
        Object = 2000
    }
}
