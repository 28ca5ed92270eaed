using System.Linq;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.Documents;

namespace CommonUI.Files
{
    /// <summary>
    /// What the user chose for publishing a file: title, description, tags, categories, where it goes and the account.
    /// </summary>
    public class PublishData
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public string TextWithAtMentions { get; set; }

        public string[] Tags { get; set; }

        public MinevioCategory[] Categories { get; set; }

        public long[] CategoriesIds
        {
            get { return Categories == null ? new long[0] : Categories.Select(c => c.Id).ToArray(); }
        }

        public CollaborationInfo CollaborationInfo { get; set; }

        public string ProviderId { get; set; }
    }
}
