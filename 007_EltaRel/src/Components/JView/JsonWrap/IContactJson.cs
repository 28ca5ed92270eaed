/*
 * Read-only wrapper over a contact's JsonObject exposing its id, display name, email, profile URL
 * and avatar URL.
 */
using SolvaTra.Common.Utilities;

namespace EltaRel.Components.JView.JsonWrap
{
    public interface IContactJson
    {
        JsonObject Json { get; }
        string Id { get; }
        string DisplayName { get; }
        string Email { get; }
        string ProfileUrl { get; }
        string AvatarUrl { get; }
    }
}
