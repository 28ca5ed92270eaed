/*
 * Immutable contact with id, name and mail address. Only the avatar address can be set after
 * construction.
 */
namespace SolvaTra.Common.Objects.Producteev
{
    public sealed class ProducteevContact : ProducteevObjectBase
    {
        public ProducteevContact(string id, string name, string email)
        {
            Id = id;
            Name = name;
            Email = email;
        }

        public override string Id { get; }

        public override string Name { get; }

        public string Email { get; }

        public string AvatarUrl { get; set; }
    }
}
