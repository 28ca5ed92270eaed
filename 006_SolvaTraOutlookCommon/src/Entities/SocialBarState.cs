/*
 * Bar display states with implicit values 0 to 2, so an unset field reads as Mini.
 */
namespace SolvaTra.Outlook.Common.Entities
{
    public enum SocialBarState
    {
        Mini,
        Full,
        Disabled
    }
}
