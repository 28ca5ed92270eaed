namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// The colours of a branding; BackColor is an HTML colour ("#1a2b3c" or a colour name).
    /// </summary>
    public class BrandingData
    {
        public string BackColor { get; set; }
    }
}
