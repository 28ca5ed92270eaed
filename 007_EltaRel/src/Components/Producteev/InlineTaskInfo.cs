/*
 * Property bag with no logic; strings start null and IsCreated false until a caller sets them.
 */
namespace EltaRel.Components.Producteev
{
    /// <summary>
    /// Holds information about inline task in a mail item.
    /// </summary>
    internal class InlineTaskInfo
    {
        public string Text { get; set; }
        public string ProjectId { get; set; }
        public string NetworkId { get; set; }
        public string TaskUrl { get; set; }
        public string HyperlinkId { get; set; }
        public bool IsCreated { get; set; }
    }
}
