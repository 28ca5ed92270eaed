/*
 * Choices for resolving a conflict when linking a profile.
 */
namespace SolvaTra.Outlook.Common.Social
{
	public enum LinkProfileConflictResolution
	{
		Fail,
		MergeEntities,
		ForceLink
	}
}
