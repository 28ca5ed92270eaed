// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    public interface IRDOItems
    {
        int Count { get; }

        [System.Runtime.CompilerServices.IndexerName("Default")]
        RDOMail this[int index] { get; }

        RDOMail Item(object index);

        RDOMail Add(object type = null);

        RDOMail Find(string filter);

        RDOMail FindNext();

        MAPITable MAPITable { get; }
    }
}
