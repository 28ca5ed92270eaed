namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// The images a branding replaces.
    /// </summary>
    public enum BrandingObjectName
    {
        Logo,
        Icon,
        TeamIcon
    }
}
