namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// An object at a service provider: its id, its type (MinevioObjectTypes) and, for objects inside a place, the place's browse id.
    /// </summary>
    public class MinevioObjectId
    {
        public MinevioObjectId(long id, int type)
            : this(id, type, 0)
        {
        }

        public MinevioObjectId(long id, int type, long browseId)
        {
            Id = id;
            Type = type;
            BrowseId = browseId;
        }

        public long Id { get; private set; }

        public int Type { get; private set; }

        public long BrowseId { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as MinevioObjectId;
            return other != null && other.Id == Id && other.Type == Type;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode() ^ Type;
        }

        public override string ToString()
        {
            return string.Format("{0}^{1}^{2}", Type, Id, BrowseId);
        }
    }
}
