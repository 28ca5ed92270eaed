/*
 * Pressed state of a button; down is -1, not 1.
 */
namespace Office.Common.Interop
{
    public enum MsoButtonState
    {
        msoButtonMixed = 2,
        msoButtonUp = 0,
        msoButtonDown = -1
    }
}
