namespace SolvaTra.Common.Enums
{
    /// <summary>
    /// The kind of content a file holds, as the shell perceives it from its extension.
    /// </summary>
    public enum PerceivedType
    {
        Unspecified,
        Text,
        Image,
        Audio,
        Video,
        Compressed,
        Document,
        System,
        Application
    }
}
