/*
 * Names the two registry roots, current user and local machine.
 */
namespace SolvaTra.Common.Utilities
{
    public enum RegHkey
    {
        HKEY_CURRENT_USER,
        HKEY_LOCAL_MACHINE
    }
}
