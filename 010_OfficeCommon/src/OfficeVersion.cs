namespace Office.Common
{
    /// <summary>
    /// Major version numbers of the host (SolvaTraContext.OfficeVersion).
    /// </summary>
    public static class OfficeVersion
    {
        public const int Outlook2007 = 12;
    }
}
