/*
 * Inspector region locations with explicit values 0, 1 and 2, so
 * default(CustomInspectorRegionLocation) is NewMessageInspectorTop.
 */
namespace SolvaTra.Outlook.Common.CustomRegions.Entities
{
    public enum CustomInspectorRegionLocation
    {
        NewMessageInspectorTop = 0,
        NewMessageInspectorEditorHeader = 1,
        InspectorContent = 2
    }
}
