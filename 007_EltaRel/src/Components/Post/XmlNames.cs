/*
 * Public constant strings for contact XML names; their values are compiled into every caller.
 */
namespace EltaRel.Components.Post
{
    public static class XmlNames
    {
        public const string Contacts = "Contacts";
        public const string Contact = "Contact";
        public const string Email = "Email";
        public const string DisplayName = "DisplayName"; 
    }
}
