using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A stream the user follows; Count is the number of its unread items.
    /// </summary>
    public class UserStream
    {
        public UserStream(int id, StreamSource source, string name)
        {
            Id = id;
            Source = source;
            Name = name;
        }

        public int Id { get; private set; }

        public StreamSource Source { get; private set; }

        public string Name { get; private set; }

        public int Count { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
