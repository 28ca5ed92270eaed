/*
 * Which language setting of the host is asked for; numbered from 1.
 */
namespace Office.Common.Interop
{
    public enum MsoAppLanguageID
    {
        msoAppLanguageIDInstall = 1,
        msoAppLanguageIDUI = 2,
        msoAppLanguageIDHelp = 3,
        msoAppLanguageIDExeMode = 4,
        msoAppLanguageIDUIPrevious = 5
    }
}
