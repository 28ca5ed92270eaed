// Stand-in for the Producteev service's reading of a new task's title: the words the create-task boxes let the user
// pick after "#" (label), "+" (assignee), "@" (follower), and "*" (star: priority, "*" alone 1, "*3" three stars) and
// "!" (deadline: "!today", "!tomorrow" or "!yyyy-mm-dd") become task fields; the rest is the title.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace SolvaTra.Providers.Producteev
{
    internal static class ProducteevSmartText
    {
        /// <summary>
        /// Sets the fields the title names on the task and gives the title without them.
        /// A prefix followed by nothing the network knows stays in the title as typed.
        /// </summary>
        public static string Apply(JObject network, JObject task, string text)
        {
            var title = new StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                bool wordStart = i == 0 || char.IsWhiteSpace(text[i - 1]);
                int end = wordStart ? Read(network, task, text, i) : -1;
                if (end < 0)
                {
                    title.Append(c);
                    i++;
                }
                else
                {
                    i = end;
                }
            }

            return string.Join(" ", title.ToString().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Applies the word at start when it is one; gives the index after it, or -1.
        /// </summary>
        private static int Read(JObject network, JObject task, string text, int start)
        {
            string rest = text.Substring(start + 1);
            switch (text[start])
            {
                case '#':
                    return Add(task, "labels", start, rest, ProducteevStore.List(network, "labels").OfType<JObject>().Select(l => Tuple.Create((string)l["id"], (string)l["title"])));
                case '+':
                    return Add(task, "responsibles", start, rest, People(network));
                case '@':
                    return Add(task, "followers", start, rest, People(network));
                case '*':
                    int stars = rest.Length > 0 && char.IsDigit(rest[0]) ? rest[0] - '0' : 1;
                    int length = rest.Length > 0 && char.IsDigit(rest[0]) ? 2 : 1;
                    if (stars > 5 || !AtWordEnd(rest, length - 1))
                    {
                        return -1;
                    }

                    task["priority"] = stars;
                    return start + length;
                case '!':
                    string word = new string(rest.TakeWhile(ch => !char.IsWhiteSpace(ch)).ToArray());
                    DateTime date;
                    if (string.Equals(word, "today", StringComparison.OrdinalIgnoreCase))
                    {
                        date = DateTime.Today;
                    }
                    else if (string.Equals(word, "tomorrow", StringComparison.OrdinalIgnoreCase))
                    {
                        date = DateTime.Today.AddDays(1);
                    }
                    else if (!DateTime.TryParseExact(word, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    {
                        return -1;
                    }

                    task["deadline"] = date.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
                    task["allday"] = true;
                    return start + 1 + word.Length;
                default:
                    return -1;
            }
        }

        private static int Add(JObject task, string listName, int start, string rest, System.Collections.Generic.IEnumerable<Tuple<string, string>> known)
        {
            var match = known.Where(k => !string.IsNullOrEmpty(k.Item2) && rest.StartsWith(k.Item2, StringComparison.OrdinalIgnoreCase) && AtWordEnd(rest, k.Item2.Length))
                             .OrderByDescending(k => k.Item2.Length).FirstOrDefault();
            if (match == null)
            {
                return -1;
            }

            var ids = ProducteevJson.Ids(task, listName).ToList();
            if (!ids.Contains(match.Item1))
            {
                ids.Add(match.Item1);
            }

            task[listName] = new JArray(ids);
            return start + 1 + match.Item2.Length;
        }

        private static System.Collections.Generic.IEnumerable<Tuple<string, string>> People(JObject network)
        {
            return ProducteevStore.List(network, "people").OfType<JObject>().Select(p => Tuple.Create((string)p["id"], ProducteevJson.ToContact(p).Name));
        }

        private static bool AtWordEnd(string text, int index)
        {
            return index >= text.Length || char.IsWhiteSpace(text[index]);
        }
    }
}
