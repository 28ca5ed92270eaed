/*
 * Ways of closing an inspector: save 0, discard 1, prompt 2.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlInspectorClose
    {
        olSave,
        olDiscard,
        olPromptForSave
    }
}
