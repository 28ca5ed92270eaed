// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    /// <summary>A recipient of a message; Type is 1 for To, 2 for Cc, 3 for Bcc.</summary>
    public sealed class RDORecipient
    {
        internal RDORecipient(string name, string address, int type)
        {
            Name = name;
            Address = address;
            Type = type;
        }

        public string Name { get; private set; }

        public string Address { get; private set; }

        public int Type { get; private set; }
    }
}
