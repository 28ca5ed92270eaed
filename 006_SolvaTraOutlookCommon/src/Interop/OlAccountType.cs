/*
 * Kinds of mail account; olOtherAccount is set explicitly to 5, so 4 is skipped.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlAccountType
    {
        olExchange,
        olImap,
        olPop3,
        olHttp,
        olOtherAccount = 5
    }
}
