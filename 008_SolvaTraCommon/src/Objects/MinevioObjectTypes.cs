/*
 * Raw type numbers as int constants. Message, Blogpost and Stream have no member in the
 * MinevioObjectType enum, so code needing them must use these constants.
 */
namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// The object type numbers of the service provider.
    /// </summary>
    public static class MinevioObjectTypes
    {
        public const int Discussion = 1;
        public const int Message = 2;
        public const int PERSON = 3;
        public const int Container = 14;
        public const int Blogpost = 38;
        public const int Document = 102;
        public const int Comment = 105;
        public const int DirectMessage = 113;
        public const int Group = 700;
        public const int Stream = 2020;
    }
}
