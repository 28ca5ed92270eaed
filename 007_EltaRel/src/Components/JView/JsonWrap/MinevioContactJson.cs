/*
 * Reads a Minevio user's fields from a JSON object for the JView's contact display.
 */
using SolvaTra.Common.Utilities;

namespace EltaRel.Components.JView.JsonWrap
{
    internal class MinevioContactJson : IContactJson
    {
        private readonly JsonObject _userData;

        public MinevioContactJson(JsonObject userData)
        {
            ArgChecker.AssertArgNotNull(userData, "userData");

            _userData = userData;
        }

        public JsonObject Json { get { return _userData; } }

        public string Id { get { return _userData.GetString("id"); } }

        /// <summary>
        /// Falls back to the userName field when displayName is missing.
        /// </summary>
        public string DisplayName { get { return _userData.TryGetString("displayName", false) ?? _userData.TryGetString("userName", true); } }

        public string Email { get { return _userData.TryGetString("emailAddress", false); } }

        public string ProfileUrl { get { return _userData.TryGetString("profile_url", false); } }

        /// <summary>
        /// Minevio user data gives no avatar here, so this is always null.
        /// </summary>
        public string AvatarUrl { get { return null; } }
    }
}
