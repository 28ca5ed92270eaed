/*
 * Exception that carries only a message, which it hands to the SolvaTraException base.
 */
using SolvaTra.Common.Exceptions;

namespace EltaRel.Components.Post
{
    public class PostDiscussionException : SolvaTraException
    {
        public PostDiscussionException(string message)
            : base(message)
        {
        }
    }
}
