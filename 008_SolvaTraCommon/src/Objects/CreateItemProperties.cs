/*
 * Adds the settings for creating a discussion on top of the shared item properties inherited from
 * BaseItemProperties.
 */
using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A new discussion: public, in a place (FolderId) or private to RecipientIds.
    /// </summary>
    public class CreateItemProperties : BaseItemProperties
    {
        public DiscussionVisibilityTypes VisibilityType { get; set; }

        public MinevioObjectId FolderId { get; set; }

        public MinevioObjectId[] RecipientIds { get; set; }

        public MinevioCategory[] Categories { get; set; }

        public string[] Tags { get; set; }

        public bool MarkAsQuestion { get; set; }

        /// <summary>
        /// False both for a null array and an empty one, so callers can skip categories in either
        /// case. HasTags follows the same rule.
        /// </summary>
        public bool HasCategories
        {
            get { return Categories != null && Categories.Length > 0; }
        }

        public bool HasTags
        {
            get { return Tags != null && Tags.Length > 0; }
        }
    }
}
