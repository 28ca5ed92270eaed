/*
 * Reads the JSON of community items for the item viewer: a display title, the outcome markers with
 * their participants, "Mark as" actions for outcomes not yet set, and a user's avatar. Outcome
 * names pass through ParseOutcomeType in both the action list and the outcome list, so a name it
 * rejects appears in neither. GetOutcomeText gives the labels for the actions. Avatar addresses
 * are resolved against the item's address and then handed to CommonUiUtils.LoadAvaterImage, which
 * does the cache and download work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonUI.LightUi;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;

namespace CommonUI.JView
{
    /// <summary>
    /// Reading the community item JSON shown in the item viewer: titles, outcomes and avatars.
    /// An outcome is {"id", "type" (an OutcomeTypes name), "note", "participants": [user ids], "predecessor"};
    /// users are looked up in the item's "users" (id → user) or, failing that, are given by id only.
    /// </summary>
    public static class CommonJViewUtils
    {
        public static string GetItemTitle(JsonObject jViewItem, bool isComment)
        {
            // "subject" is used when "title" is missing. CleanString turns a missing value into an
            // empty string, so a comment without either gets just "Re: ".
            var title = (jViewItem.TryGetString("title") ?? jViewItem.TryGetString("subject")).CleanString();
            return isComment ? string.Format("Re: {0}", title) : title;
        }

        /// <summary>
        /// One action a suggested outcome type not yet set, in the order of the types; the action calls onSelect with the type.
        /// </summary>
        public static List<DisplayAction> PrepareOutcomeActionsList(JsonObject[] suggestedOutcomes, JsonObject[] currentOutcomes, Action<OutcomeTypes> onSelect)
        {
            // Null arrays count as empty, and current outcomes whose type does not parse are
            // ignored.
            var current = new HashSet<OutcomeTypes>((currentOutcomes ?? new JsonObject[0])
                .Select(o => ParseOutcomeType(o.TryGetString("type")))
                .Where(t => t.HasValue)
                .Select(t => t.Value));
            // A suggested entry is either an object with a "name" or a plain string. Example:
            // suggested "helpful", "decision" and "helpful", with decision already set, gives one
            // action for Helpful. Distinct drops the repeat, and OrderBy sorts by the enum's
            // numeric values.
            return (suggestedOutcomes ?? new JsonObject[0])
                .Select(o => ParseOutcomeType(o.IsDictionary ? o.TryGetString("name") : o.String))
                .Where(t => t.HasValue && !current.Contains(t.Value))
                .Select(t => t.Value)
                .Distinct()
                .OrderBy(t => t)
                .Select(t => new DisplayAction(string.Format("Mark as {0}", GetOutcomeText(t)), () => onSelect(t)))
                .ToList();
        }

        /// <summary>
        /// The outcomes of the comment (or of the item when there is no comment), leaving out those a later outcome
        /// succeeded; outcomes of unknown type are skipped.
        /// </summary>
        public static List<Outcome> GetOutcomesFromJson(this JsonObject item, JsonObject comment = null)
        {
            var outcomesJson = (comment ?? item).TryGetArray("outcomes", true);
            // Every id named by a "predecessor" above 0 has been replaced. Example: outcomes 5 and
            // 7, where 7 has predecessor 5, leave only 7.
            var succeeded = new HashSet<long>(outcomesJson.Select(o => o.TryGetLong("predecessor", 0L)).Where(id => id > 0));
            var outcomes = new List<Outcome>();
            foreach (var json in outcomesJson)
            {
                var type = ParseOutcomeType(json.TryGetString("type"));
                var id = json.TryGetLong("id", 0L);
                // An outcome without an id gets 0, which is never in the set, because only ids
                // above 0 are added.
                if (!type.HasValue || succeeded.Contains(id))
                {
                    continue;
                }
                // Participants are always looked up in the item's "users", even when the outcomes
                // come from a comment.
                var participants = json.TryGetArray("participants", true).Select(p => GetPerson(item, p.Long)).ToList();
                outcomes.Add(new Outcome(id, type.Value, json.TryGetString("note"), participants));
            }
            return outcomes;
        }

        /// <summary>
        /// The user's avatar ("image"."url", or "avatar"); a relative address is taken from the item's server.
        /// </summary>
        public static void LoadAvaterImage(JsonObject jViewItem, LightImageDefault image, JsonObject user, DiskImageCache imageCache)
        {
            string url = null;
            if (user != null)
            {
                var imageJson = user.TryGetValue("image");
                url = imageJson != null ? imageJson.TryGetString("url") : null;
                // "image"."url" is preferred, and "avatar" is used only when it is missing.
                url = url ?? user.TryGetString("avatar");
            }
            Uri itemUri;
            Uri relative;
            if (!string.IsNullOrEmpty(url) && !Uri.IsWellFormedUriString(url, UriKind.Absolute) && Uri.TryCreate(jViewItem.TryGetString("url"), UriKind.Absolute, out itemUri) &&
                Uri.TryCreate(itemUri, url, out relative))
            {
                url = relative.AbsoluteUri;
            }
            CommonUiUtils.LoadAvaterImage(url, image, imageCache);
        }

        public static OutcomeTypes? ParseOutcomeType(string name)
        {
            OutcomeTypes type;
            // Underscores are removed and case is ignored, so "action_required" matches
            // ActionRequired. IsDefined rejects numeric strings such as "42", which Enum.TryParse
            // would accept.
            if (!string.IsNullOrEmpty(name) && Enum.TryParse(name.Replace("_", string.Empty), true, out type) && Enum.IsDefined(typeof(OutcomeTypes), type))
            {
                return type;
            }
            // "final" is also accepted as a name for Finalized.
            if (string.Equals(name, "final", StringComparison.OrdinalIgnoreCase))
            {
                return OutcomeTypes.Finalized;
            }
            return null;
        }

        /// <summary>
        /// Most labels come from GStrings. Two are fixed English text, and any other type shows its
        /// enum name.
        /// </summary>
        public static string GetOutcomeText(OutcomeTypes type)
        {
            switch (type)
            {
                case OutcomeTypes.Decision:
                    return GStrings.Outcomes_Decision;
                case OutcomeTypes.Helpful:
                    return GStrings.Outcomes_Helpful;
                case OutcomeTypes.Success:
                    return GStrings.Outcomes_Success;
                case OutcomeTypes.Finalized:
                    return GStrings.Outcomes_Final;
                case OutcomeTypes.Outdated:
                    return GStrings.Outcomes_Outdated;
                case OutcomeTypes.Official:
                    return GStrings.Outcomes_Official;
                case OutcomeTypes.Resolved:
                    return GStrings.Outcomes_Resolved;
                case OutcomeTypes.ActionRequired:
                    return "Action required";
                case OutcomeTypes.WontFix:
                    return "Won't fix";
                default:
                    return type.ToString();
            }
        }

        private static MinevioPerson GetPerson(JsonObject item, long userId)
        {
            var users = item.TryGetValue("users");
            // The "users" object is keyed by the id written in invariant culture, for example
            // "42".
            var user = users != null ? users.TryGetValue(userId.ToString(System.Globalization.CultureInfo.InvariantCulture)) : null;
            // A user not found keeps only the id: Name becomes "42", and UserName and EmailAddress
            // are null. A user that is found gets displayName as Name, or userName when
            // displayName is missing.
            return new MinevioPerson
            {
                Id = new MinevioObjectId(userId, MinevioObjectTypes.PERSON),
                Name = user != null ? user.TryGetString("displayName") ?? user.TryGetString("userName") : userId.ToString(System.Globalization.CultureInfo.InvariantCulture),
                UserName = user != null ? user.TryGetString("userName") : null,
                EmailAddress = user != null ? user.TryGetString("email") : null
            };
        }
    }
}
