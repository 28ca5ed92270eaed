namespace SolvaTra.Outlook.Common.Mapi
{
    /// <summary>
    /// MAPI property tags read through Fields[...] (Unicode string types).
    /// </summary>
    public static class PropertiesMapping
    {
        public const int PR_DISPLAY_NAME = 0x3001001F;
        public const int PR_SERVICE_NAME = 0x3D09001F;
    }
}
