/*
 * Holds one public string constant; const values are compiled into the assemblies that use them,
 * so changing it means rebuilding those.
 */
namespace SolvaTra.Outlook.Common.Entities
{
    public static class OutlookConsts
    {
        public const string SearchFolderName = "Minevio Super Search";
    }
}
