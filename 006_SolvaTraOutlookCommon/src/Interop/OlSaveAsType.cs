namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// Save-as formats, numbered implicitly from olTXT = 0 up to olMHTML = 10.
    /// </summary>
    public enum OlSaveAsType
    {
        olTXT,
        olRTF,
        olTemplate,
        olMSG,
        olDoc,
        olHTML,
        olVCard,
        olVCal,
        olICal,
        olMSGUnicode,
        olMHTML
    }
}
