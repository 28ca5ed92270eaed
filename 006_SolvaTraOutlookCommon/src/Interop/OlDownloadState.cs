/*
 * Download state of an item: 0 for header only, 1 for the full item.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlDownloadState
    {
        olHeaderOnly,
        olFullItem
    }
}
