/*
 * Exchange store types, numbered 0 to 3; olNotExchange = 3 covers stores that are not Exchange.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlExchangeStoreType
    {
        olPrimaryExchangeMailbox,
        olExchangeMailbox,
        olExchangePublicFolder,
        olNotExchange
    }
}
