/*
 * Reads a Producteev user from JSON for the JView's contact display, building a full name and an
 * avatar link.
 */
using SolvaTra.Common.Utilities;

namespace EltaRel.Components.JView.JsonWrap
{
    internal class ProducteevContactJson : IContactJson
    {
        private readonly JsonObject _userData;

        public ProducteevContactJson(JsonObject userData)
        {
            ArgChecker.AssertArgNotNull(userData, "userData");
            
            _userData = userData;
        }

        public JsonObject Json { get { return _userData; } }

        public string Id { get { return _userData.GetString("id"); } }

        /// <summary>
        /// Joins first and last name with a space: "Ann" and "Lee" give "Ann Lee".
        /// </summary>
        public string DisplayName { get { return _userData.GetString("firstname") + " " + _userData.GetString("lastname"); } }

        public string Email { get { return _userData.GetString("email"); } }

        /// <summary>
        /// Always null, since no profile link is read from the user data.
        /// </summary>
        public string ProfileUrl { get { return null; } }

        public string AvatarUrl {
            get
            {
                var avatar = _userData.GetString("avatar_path");
                // avatar_path is used as a folder prefix: "avatars/12/" gives
                // "avatars/12/medium.png".
                return avatar == null ? null : string.Format("{0}medium.png", avatar);
            }
        }
    }
}
