/*
 * Immutable description of a document's audience, built once from a visibility type, container and
 * people, and rendered as short text by ToString.
 */
using System.Linq;
using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Objects.Documents
{
    /// <summary>
    /// Who a document is published to: the whole community, one place, or the people named.
    /// </summary>
    public class CollaborationInfo
    {
        public CollaborationInfo(DiscussionVisibilityTypes visibilityType, MinevioContainer container, MinevioPerson[] people)
        {
            VisibilityType = visibilityType;
            Container = container;
            // A null people array becomes an empty one, so ToString and other readers never need a
            // null check.
            People = people ?? new MinevioPerson[0];
        }

        public DiscussionVisibilityTypes VisibilityType { get; private set; }

        public MinevioContainer Container { get; private set; }

        public MinevioPerson[] People { get; private set; }

        public override string ToString()
        {
            switch (VisibilityType)
            {
                case DiscussionVisibilityTypes.Place:
                    return "Place: " + Container;
                case DiscussionVisibilityTypes.Private:
                    return "People: " + string.Join(", ", People.Select(p => p.Name));
                // Any visibility other than Place or Private, including unnamed enum values, reads
                // as the entire community.
                default:
                    return "Entire community";
            }
        }
    }
}
