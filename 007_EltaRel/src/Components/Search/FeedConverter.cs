/*
 * Turns index metadata rows into search feed items for appointments, attachments, mails and
 * contacts. Appointment and attachment rows map one to one. Mail rows are grouped by subject with
 * one leading "fw: " or "re: " removed, and each group becomes its newest message, which carries
 * the whole thread as children that point back to it. Contact rows drop blocked addresses and are
 * merged per resolved entity when a social manager exists, and contacts matching the query are
 * stamped with the current time.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events.Search;
using SolvaTra.Outlook.Common.Social;
using SolvaTra.Outlook.Components.Indexing.Entities;

#endregion

namespace EltaRel.Components.Search
{
    /// <summary>
    /// Converts <see cref="IndexingMetadata"/> into <see cref="SearchResultItem"/>.
    /// </summary>
    internal static class FeedConverter
    {
        #region Public Methods

        /// <summary>
        /// Select is deferred, so the conversion runs each time the result is enumerated, not when
        /// this method returns.
        /// </summary>
        public static IEnumerable<SearchResultItem> GetAppointmentFeedItems(IEnumerable<IndexingMetadata> searchResults)
        {
            return searchResults.Select(GetAppointmentFeedItem);
        }

        public static SearchResultItem GetAppointmentFeedItem(IndexingMetadata indexingMetadata)
        {
            // The metadata Title becomes the item Description and CustomData becomes the item
            // Title, with no parsing of CustomData here.
            return new IndexingResultItem
            {
                Time = indexingMetadata.DisplayTime,
                Description = indexingMetadata.Title,
                Type = SocialDataTypes.EmailFirstRecipientAppoinment,
                Title = indexingMetadata.CustomData,
                EntryId = indexingMetadata.ItemId
            };
        }

        public static IEnumerable<SearchResultItem> GetAttachmentFeedItems(IEnumerable<IndexingMetadata> searchResults)
        {
            return searchResults.Select(GetAttachmentFeedItem);
        }

        public static SearchResultItem GetAttachmentFeedItem(IndexingMetadata indexingMetadata)
        {
            // CustomData is split on ';' and only the first segment, trimmed, becomes the Title,
            // so " report.pdf ;x" gives "report.pdf"; a null or empty CustomData gives a null
            // Title. Data carries SeconderyItemId.
            return new IndexingResultItem
            {
                Data = indexingMetadata.SeconderyItemId,
                Time = indexingMetadata.DisplayTime,
                Description = indexingMetadata.Title,
                Title = !String.IsNullOrEmpty(indexingMetadata.CustomData)
                                  ? indexingMetadata.CustomData.Split(';').First().Trim()
                                  : null,
                Type = SocialDataTypes.Attachment,
                EntryId = indexingMetadata.ItemId
            };
        }

        /// <summary>
        /// get mail feed
        /// </summary>
        /// <param name="searchResults">index entites</param>
        /// <returns>seach results as feed</returns>
        public static IEnumerable<SearchResultItem> GetMailFeedItems(IEnumerable<IndexingMetadata> searchResults)
        {
            //to combine threads as 1 result
            return searchResults.GroupBy(row => GetGroupingTitle(row.Title))
                .Select(p => GetMailFeedItemsGroup(p.ToList()));
        }

        /// <summary>
        /// get contact feed
        /// </summary>
        /// <param name="searchResultsBase">index entites</param>
        /// <param name="eventArgs">search event args</param>
        /// <returns>seach results as feed</returns>
        public static IEnumerable<SearchResultItem> GetContactFeedItems(IEnumerable<IndexingMetadata> searchResultsBase, SearchRequestEventArgs eventArgs)
        {
            // Successful is set only after every item is built, so an exception leaves it unset
            // when the using block disposes the ODC.
            using (ODC odc = new ODC("Merging contacts results"))
            {
                // Starts null, but both branches below assign a list, so the loop never sees null.
                List<SearchResultItem> searchResultItems = null;

                // case social feature are on
                if (OutlookContext.Context.SocialManager != null)
                {
                    // excludes blocked addresses
                    Dictionary<long, IEnumerable<IndexingMetadata>> searchResults =
                        searchResultsBase.Where(s => !OutlookContext.Context.SocialManager.IsEmailBlacked(s.ItemId))
                            .GroupBy(r => OutlookContext.Context.SocialManager.GetEntityId(new Contact(r.ItemId, r.SeconderyItemId)))
                            .ToDictionary(g => g.Key, g => g.Select(im => im));

                    // convert to feed item only entities which had their name resolved
                    searchResultItems =
                        searchResults.Where(p => p.Key != 0)
                            .Select(p => GetFeedItem(p.Key, p.Value))
                            .Where(x => x != null)
                            .ToList();

                    // add all non resolvable emails
                    if (searchResults.ContainsKey(0))
                    {
                        // Entity id 0 marks addresses the social manager could not resolve. These
                        // rows are not merged: each becomes its own item, with SeconderyItemId as
                        // the name and ItemId as the email.
                        searchResultItems.AddRange(
                            searchResults[0].Select(m => GetFeedItem(m.SeconderyItemId, m.ItemId)));
                    }
                }
                else
                {
                    // Without a social manager there is no blocking and no merging, and every row
                    // becomes its own contact item.
                    searchResultItems = searchResultsBase.Select(m => GetFeedItem(m.SeconderyItemId, m.ItemId)).ToList();
                }

                // mark contacts matching the query as most recent
                foreach (SearchResultItem item in searchResultItems)
                {
                    // The match is a case-insensitive substring test on the first email or the
                    // display name, so query "ann" matches "Joanne". Giving matches the current
                    // time makes them newer than every other item.
                    if (item.AuthorMail.IndexOf(eventArgs.Query, StringComparison.InvariantCultureIgnoreCase) != -1 ||
                    item.Description.IndexOf(eventArgs.Query, StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        item.Time = DateTime.Now;
                    }
                }

                // Reached only when every item was built and stamped without an exception.
                odc.Successful = true;
                return searchResultItems;
            }
        }

        #endregion

        #region Private Methods

        // returns key to group by results. based on REs and FWs of the title. returns a guid when title is empty
        /// <summary>
        /// when expanding search results in a window - group searches by title (to combine mail threads)
        /// </summary>
        /// <param name="title">title of search result</param>
        /// <returns>string identifier for grouping</returns>
        private static string GetGroupingTitle(string title)
        {
            // An empty title gets a fresh GUID, so each untitled mail forms its own group instead
            // of all untitled mails collapsing into one.
            if (String.IsNullOrEmpty(title))
            {
                return Guid.NewGuid().ToString();
            }
            // Only one prefix is removed, so "Re: Fw: Plan" becomes "Fw: Plan" and groups apart
            // from "Plan". The prefix test ignores case, but GroupBy then compares keys with the
            // default case-sensitive comparer.
            if (title.StartsWith("fw: ", StringComparison.OrdinalIgnoreCase) || title.StartsWith("re: ", StringComparison.OrdinalIgnoreCase))
            {
                // A title that is exactly "re: " is kept as is rather than reduced to an empty
                // key.
                if (title.Length > 4)
                {
                    title=title.Remove(0, 4);
                }
            }

            return title;
        }

        /// <summary>
        /// Builds one feed item per subject group. The newest row is the head, and the thread hangs
        /// below it.
        /// </summary>
        private static SearchResultItem GetMailFeedItemsGroup(IEnumerable<IndexingMetadata> indexingMetadata)
        {
            if (indexingMetadata != null)
            {
                // The row with the latest DisplayTime becomes the visible head of the thread.
                IndexingMetadata firstFeed = indexingMetadata.OrderByDescending(im => im.DisplayTime).FirstOrDefault();
                if (firstFeed != null)
                {
                    // Children skip rows with an empty ItemId and are ordered newest first. The
                    // head's own row is also among them when its ItemId is set, and passing null
                    // keeps children from nesting further.
                    List<EmailResultItem> feedConversationItems =
                    indexingMetadata.Where(im => !String.IsNullOrEmpty(im.ItemId))
                        .OrderByDescending(im => im.DisplayTime)
                        .Select(im => GetMailFeedItem(im, null))
                        .ToList();

                    // if there is only 1 email in conversation, no need to group it
                    if (feedConversationItems.Count == 1)
                    {
                        // A lone message shows no thread list, so the head gets a null
                        // ConversationItems.
                        feedConversationItems = null;
                    }

                    // return first feed message with related group
                    return GetMailFeedItem(firstFeed, feedConversationItems);
                }
            }
            
            // Reached only for a null or empty group; GroupBy never yields empty groups, so the
            // mail path does not hit this.
            return null;
        }

        private static EmailResultItem GetMailFeedItem(IndexingMetadata indexingMetadata, List<EmailResultItem> conversationItems)
        {
            // extract participants names
            string senderEmail = !String.IsNullOrEmpty(indexingMetadata.CustomData)
                                && !String.IsNullOrEmpty(indexingMetadata.CustomData.Split(';').LastOrDefault())
                                    ? indexingMetadata.CustomData.Split(';').LastOrDefault()
                                    : "Unknown";

            // The name falls back to the email, which itself falls back to "Unknown", so both are
            // non-empty.
            string senderName = !String.IsNullOrEmpty(indexingMetadata.CustomData)
                                && !String.IsNullOrEmpty(indexingMetadata.CustomData.Split(';')[0])
                                    ? indexingMetadata.CustomData.Split(';')[0]
                                    : senderEmail;

            // An empty subject is shown as "[No Subject]", while the grouping key used a GUID for
            // it.
            EmailResultItem emailFeedItem = new EmailResultItem
                                                {
                                                    Time = indexingMetadata.DisplayTime,
                                                    Description = !String.IsNullOrEmpty(indexingMetadata.Title) ? indexingMetadata.Title : "[No Subject]",
                                                    ConversationItems = conversationItems,
                                                    SenderName = senderName,
                                                    SenderEmail = senderEmail,
                                                    EntryId = indexingMetadata.ItemId,
                                                    PstScope = indexingMetadata.PstScope,
                                                    Type = SocialDataTypes.EmailFirstRecipient,
                                                    Snippet = indexingMetadata.Snippet,
                                                    HasAttachments = indexingMetadata.HasAttachments
                                                };

            // Children are linked to this new head instance; the head's own row among them is a
            // separate object.
            if (conversationItems != null)
            {
                foreach (EmailResultItem emailResultItem in conversationItems)
                {
                    // Overwrites any Parent a child held, so each child ends with the last head it
                    // was passed to.
                    emailResultItem.Parent = emailFeedItem;
                }
            }

            return emailFeedItem;
        }

        /// <summary>
        /// Builds one contact item for a resolved entity from all its rows. Id 0 returns null, and
        /// the caller filters nulls out.
        /// </summary>
        private static SearchResultItem GetFeedItem(long entityId, IEnumerable<IndexingMetadata> indexingMetadatas)
        {
            if (entityId == 0)
            {
                return null;
            }

            // Materialised once because the rows are read twice below.
            IndexingMetadata[] indexingMetas = indexingMetadatas.ToArray();

            // extract entities for client side
            string[] emails = indexingMetas.Select(im => im.ItemId).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            // Both lists are de-duplicated case-insensitively and keep first-seen order, so
            // AuthorMail is the first email met.
            string[] names = indexingMetas.Select(im => im.SeconderyItemId).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();

            // Name, company, phone and avatar come from the social manager's summary, not from the
            // index rows.
            EntitySummary summary = OutlookContext.Context.SocialManager.GetSummary(entityId);
            string avatarUri;
            // The cache is obtained per call and disposed right after the single avatar lookup.
            using (var cache = OutlookContext.Context.ImageCacheManager.GetCache())
            {
                avatarUri = cache.GetImageFromCache(summary.AvatarUri);
            }
            // The summary display name wins; otherwise the first indexed name is used, or null if
            // there are none.
            string contactFullName = summary.DisplayName ?? names.FirstOrDefault();

            return new ContactSearchResultItem
                        {
                            AuthorMail = emails.FirstOrDefault(),
                            ContactEmails = emails,
                            ContactNames = names,
                            ContactName = contactFullName,
                            Description = contactFullName,
                            AvatarUrl = avatarUri,
                            Company = summary.Company,
                            EntityId = entityId,
                            PhoneNumber = summary.PhoneNumber,
                            Type = SocialDataTypes.Contact
                        };
        }

        /// <summary>
        /// Single-address item with no entity id or avatar. Callers pass (SeconderyItemId, ItemId)
        /// as (name, email).
        /// </summary>
        private static SearchResultItem GetFeedItem(string name, string email)
        {
            return new ContactSearchResultItem
                       {
                           AuthorMail = email,
                           ContactEmails = new[] { email },
                           ContactNames = new[] { name },
                           ContactName = name,
                           Description = name,
                           Company = null,
                           PhoneNumber = null,
                           Type = SocialDataTypes.Contact
                       };
        }

        #endregion
    }
}
