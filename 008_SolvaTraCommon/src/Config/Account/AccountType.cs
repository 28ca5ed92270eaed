/*
 * The kinds of account. ReadAccounts parses the file's "type" attribute into these names, ignoring
 * case.
 */
namespace SolvaTra.Common.Config.Account
{
    public enum AccountType
    {
        NotSet,
        Twitter,
        Facebook,
        LinkedIn,
        AddressBook,
        ImportedFromExchange,
        MicrosoftOffice365,
        GoogleApps,
        GoogleMail,
        SharePoint,
        Minevio,
        Producteev,
        PersonalConnect,
        SharedConnect
    }
}
