namespace CommonUI.Branding
{
    /// <summary>
    /// How the toolkit's controls behave in the host: custom scroll bars on scrollable controls, and
    /// light elements following the mouse while their window has no focus.
    /// </summary>
    public static class UiConfiguration
    {
        static UiConfiguration()
        {
            HandleMouseEventsWhenNoFocus = true;
        }

        public static bool UseCustomScrollbars { get; set; }

        public static bool HandleMouseEventsWhenNoFocus { get; set; }
    }
}
