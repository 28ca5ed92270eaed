// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    /// <summary>
    /// The Fields[...] of an object: a property tag (int, uint, enum) or a schema name
    /// ("http://schemas.microsoft.com/mapi/proptag/0x0037001F", ".../mapi/id/{guid}/0x8105",
    /// ".../mapi/string/{guid}/Name"). A property the object does not have reads as null.
    /// </summary>
    public sealed class RDOFields
    {
        private readonly IPropertySource _source;

        internal RDOFields(IPropertySource source)
        {
            _source = source;
        }

        public object this[object propTag]
        {
            get { return _source.GetProperty(PropertyKey.Parse(propTag)); }
            set { _source.SetProperty(PropertyKey.Parse(propTag), value); }
        }
    }
}
