// Stand-in for the MAPI wrapper library over a local mail store on disk.
namespace SolvatraRedLib
{
    /// <summary>An object whose MAPI properties can be read and written (message, store, attachment, account).</summary>
    internal interface IPropertySource
    {
        object GetProperty(PropertyKey key);

        void SetProperty(PropertyKey key, object value);
    }
}
