/*
 * Kinds of address entry. The values have gaps and are not declared in numeric order:
 * olLdapAddressEntry is 20 but is listed last. Any comparison must use the numbers, not the
 * declaration order.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    public enum OlAddressEntryUserType
    {
        olExchangeUserAddressEntry = 0,
        olExchangeDistributionListAddressEntry = 1,
        olExchangePublicFolderAddressEntry = 2,
        olExchangeAgentAddressEntry = 3,
        olExchangeOrganizationAddressEntry = 4,
        olExchangeRemoteUserAddressEntry = 5,
        olOutlookContactAddressEntry = 10,
        olOutlookDistributionListAddressEntry = 11,
        olSmtpAddressEntry = 30,
        olOtherAddressEntry = 40,
        olLdapAddressEntry = 20
    }
}
