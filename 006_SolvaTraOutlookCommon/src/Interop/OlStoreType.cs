namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// Store file formats. olStoreUnicode follows olStoreDefault = 1, so it is 2.
    /// </summary>
    public enum OlStoreType
    {
        olStoreDefault = 1,
        olStoreUnicode,
        olStoreANSI = 3
    }
}
