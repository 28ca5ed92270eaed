/*
 * Word information codes, passed to the host as numbers.
 */
namespace Office.Common.Interop.Word
{
    public enum WdInformation
    {
        wdHorizontalPositionRelativeToTextBoundary = 7,
        wdVerticalPositionRelativeToTextBoundary = 8
    }
}
