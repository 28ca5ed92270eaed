namespace CommonUI
{
    /// <summary>
    /// Glyphs drawn with the ProducteevFont* fonts. The icon font is not installed here, so these are
    /// Unicode symbols the fallback font has.
    /// </summary>
    public static class ProducteevFontCharacters
    {
        public const char Checked = '\u2611';
        public const char Unchecked = '\u2610';
        public const char Contact = '\u263A';
        public const char Network = '\u2318';
        public const char Star = '\u2605';
        public const char Bell = '\u266A';
        public const char Clock = '\u231A';
        public const char Deadline = '\u231B';
        public const char Eye = '\u25C9';
        public const char Label = '\u25C6';
        public const char Labels = '\u2756';
        public const char Project = '\u25A4';
        public const char Repeat = '\u21BB';
        public const char Subtasks = '\u2630';
    }
}
