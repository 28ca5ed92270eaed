/*
 * Word unit codes; only the character unit is defined.
 */
namespace Office.Common.Interop.Word
{
    public enum WdUnits
    {
        wdCharacter = 1
    }
}
