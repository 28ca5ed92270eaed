/*
 * Keys for placing a control beside built-in controls, and for its tag.
 */
namespace Office.Common.Ribbon
{
    public enum RibbonProperties
    {
        InsertAfterMso,
        InsertBeforeMso,
        Tag
    }
}
