// Stand-in for the Producteev client's parsing of the service's JSON: people, labels and subtasks as the service sends them.
using System.Drawing;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Providers.Producteev
{
    public static class ProducteevParsingHelper
    {
        public static ProducteevContact ParseUser(JsonObject user)
        {
            string name = string.Format("{0} {1}", user.TryGetString("firstname", true), user.TryGetString("lastname", true)).Trim();
            return new ProducteevContact(user.TryGetString("id"), name, user.TryGetString("email")) { AvatarUrl = user.TryGetString("avatar") };
        }

        public static ProducteevLabel ParseLabel(JsonObject label)
        {
            return new ProducteevLabel(label.TryGetString("id"), label.TryGetString("title"),
                                       ColorTranslator.FromHtml(label.TryGetString("foreground_color") ?? "#FFFFFF"),
                                       ColorTranslator.FromHtml(label.TryGetString("background_color") ?? "#808080"));
        }

        /// <summary>
        /// A subtask without a status is open (1).
        /// </summary>
        public static ProducteevSubtask ParseSubtask(JsonObject subtask)
        {
            return new ProducteevSubtask(subtask.TryGetString("id"), subtask.TryGetString("title"), subtask.TryGetInteger("status", 1));
        }
    }
}
