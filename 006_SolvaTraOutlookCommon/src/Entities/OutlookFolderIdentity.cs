/*
 * Folder identities keyed by explicit numbers. They form a low range up to 30, blocks at 1001 to
 * 1004 and 2000 to 2003, a lone 9029, and Ignored at 3000. Code mapping stored or received numbers
 * to this enum depends on these exact values.
 */
namespace SolvaTra.Outlook.Common.Entities
{
	public enum OutlookFolderIdentity
	{
		NotDefault =0,
		/// <summary>
		/// Having no initializer, IpmRoot follows NotDefault and takes the value 1.
		/// </summary>
		IpmRoot,
		DeletedItems         = 3,
		Outbox               = 4,
		SentMail             = 5,
		Inbox                = 6,
		Calendar             = 9,
		Contacts             = 10,
		Journal              = 11,
		Notes                = 12,
		Tasks                = 13,
		Drafts               = 16,
		PublicFoldersAllPublicFolders = 18,
		Conflicts            = 19,
		SyncIssues           = 20,
		LocalFailures        = 21,
		ServerFailures       = 22,
		Junk                 = 23,
		RssSubscriptions     = 25,
		ToDo				    = 28,
        ManagedEmail		    = 29,
        SuggestedContacts	    = 30,
        /// <summary>
        /// Declared before the 1001 block although 9029 is the largest value; declaration order
        /// does not change any value.
        /// </summary>
        PublicFoldersFavorites = 9029,
        MinevioApplicationFolder  = 1001,
		ConversationActionSettings = 1002,
	   QuickStepSettings	  = 1003,
        NewsFeed               = 1004,
	   RootFolders  = 2000,
        SearchFolders = 2001,
        RecoverableItems = 2002,
        OnlineExchangeRootFolders = 2003,

        Ignored = 3000
	}
}
