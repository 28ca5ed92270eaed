/*
 * Editor kinds. olEditorRTF has no value of its own and follows olEditorHTML = 2, so it is 3.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlEditorType
    {
        olEditorHTML = 2,
        olEditorRTF,
        olEditorText = 1,
        olEditorWord = 4
    }
}
