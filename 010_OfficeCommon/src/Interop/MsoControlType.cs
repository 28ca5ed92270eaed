/*
 * Kinds of command bar control; popup is 10, so the values are not consecutive.
 */
namespace Office.Common.Interop
{
    public enum MsoControlType
    {
        msoControlCustom = 0,
        msoControlButton = 1,
        msoControlEdit = 2,
        msoControlDropdown = 3,
        msoControlComboBox = 4,
        msoControlPopup = 10
    }
}
