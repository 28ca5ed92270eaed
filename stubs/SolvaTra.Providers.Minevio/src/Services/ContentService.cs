// Stand-in for the collaboration server's content API: discussions, comments, messages, likes, answers and outcomes in the local data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Exceptions;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Providers.Minevio.Services
{
    public class ContentService : IContentService
    {
        public static readonly Version _atMentionServiceSupportedVersion = new Version(5, 0);

        private readonly MinevioStore _store;
        private readonly Func<Version> _serviceVersion;

        internal ContentService(MinevioStore store, Func<Version> serviceVersion)
        {
            _store = store;
            _serviceVersion = serviceVersion;
        }

        public MinevioObjectId CreateItem(BaseItemProperties itemProperties, IOperationHandle operationHandle)
        {
            if (operationHandle != null && operationHandle.IsCanceled)
            {
                throw new OperationCanceledException();
            }

            return _store.Update(data =>
            {
                var reply = itemProperties as ReplyItemProperties;
                return reply != null ? AddComment(data, reply) : AddDiscussion(data, (CreateItemProperties)itemProperties);
            });
        }

        public bool IsMentionsSuppported()
        {
            var version = _serviceVersion();
            return version != null && version >= _atMentionServiceSupportedVersion;
        }

        public void UpdateDiscussionCategoriesTags(MinevioObjectId discussionId, MinevioCategory[] categories, string[] tags, IOperationHandle operationHandle)
        {
            _store.Update(data =>
            {
                var discussion = MinevioStore.Find(data, "discussions", discussionId.Id);
                discussion["categories"] = new JArray((categories ?? new MinevioCategory[0]).Select(c => c.Name));
                discussion["tags"] = new JArray(tags ?? new string[0]);
            });
        }

        public void PostStatusUpdate(string html, MinevioContainer place)
        {
            _store.Update(data =>
            {
                long id = MinevioStore.NewId(data);
                MinevioStore.List(data, "statuses").Add(new JObject
                {
                    { "id", id }, { "html", html }, { "author", MinevioJson.Me(data) }, { "created", MinevioStore.Now() },
                    { "place", place == null ? null : (JToken)place.Id.Id }
                });
                MinevioJson.AddActivity(data, "post", MinevioObjectTypes.Blogpost, id, html, MinevioJson.Url(data, "status", id), null);
            });
        }

        public MinevioObjectId SendDirectMessage(MinevioObjectId[] recipientIds, string html)
        {
            if (recipientIds == null || recipientIds.Length == 0)
            {
                throw new MinevioServerException(4000, "A direct message needs recipients");
            }

            return _store.Update(data =>
            {
                long id = MinevioStore.NewId(data);
                var recipients = recipientIds.Select(r => r.Id).ToArray();
                MinevioStore.List(data, "messages").Add(new JObject
                {
                    { "id", id }, { "html", html }, { "author", MinevioJson.Me(data) }, { "created", MinevioStore.Now() }, { "recipients", new JArray(recipients) }
                });
                MinevioJson.AddActivity(data, "send", MinevioObjectTypes.DirectMessage, id, html, MinevioJson.Url(data, "inbox/dm", id), recipients);
                return new MinevioObjectId(id, MinevioObjectTypes.DirectMessage);
            });
        }

        public void MarkItemAsRead(string uri, bool read, Action<Exception> callback)
        {
            MinevioStore.Run(() => _store.Update(data =>
            {
                var activities = MinevioStore.List(data, "activities").OfType<JObject>().Where(a => (string)a["url"] == uri).ToList();
                if (activities.Count == 0)
                {
                    throw new MinevioServerException(4035, "No stream item " + uri);
                }

                activities.ForEach(a => a["read"] = read);
            }), callback);
        }

        public void GetItemPreviewData(int itemType, long itemId, bool includeComments, bool markAsRead, Action<JsonObject, Exception> callback, IOperationHandle operationHandle)
        {
            MinevioStore.Run(operationHandle, () => new JsonObject(_store.Update(data =>
            {
                if (itemType == MinevioObjectTypes.Comment)
                {
                    // A comment is shown as the item it answers.
                    var comment = MinevioStore.Find(data, "comments", itemId);
                    itemType = (int)comment["rootType"];
                    itemId = (long)comment["root"];
                }

                var item = MinevioStore.Find(data, MinevioJson.ItemsList(itemType), itemId);
                var json = MinevioJson.Preview(data, itemType, item, includeComments);
                if (markAsRead)
                {
                    foreach (var activity in MinevioStore.List(data, "activities").OfType<JObject>().Where(a => (long)a["objectId"] == itemId))
                    {
                        activity["read"] = true;
                    }
                }

                return json;
            })), callback);
        }

        public void LikeObject(int itemType, long itemId, bool like, Action<Exception> callback)
        {
            MinevioStore.Run(() => _store.Update(data =>
            {
                var item = FindLikeable(data, itemType, itemId);
                long me = MinevioJson.Me(data);
                var likes = ((JArray)item["likes"] ?? new JArray()).Select(l => (long)l).Where(l => l != me).ToList();
                if (like)
                {
                    likes.Add(me);
                }

                item["likes"] = new JArray(likes);
            }), callback);
        }

        public void GetUsersLiked(int itemType, long itemId, Action<JsonObject, Exception> callback)
        {
            MinevioStore.Run(null, () => _store.Read(data =>
            {
                var item = FindLikeable(data, itemType, itemId);
                var people = new JArray(((JArray)item["likes"] ?? new JArray()).Select(l => MinevioJson.PersonJson(data, (long)l)));
                return JsonObject.Parse(people.ToString());
            }), callback);
        }

        /// <summary>
        /// Marks the comment as the correct ("correct") or a helpful ("helpful") answer of its question (or takes the mark away).
        /// </summary>
        public void MarkAnswer(long commentId, string itemType, bool mark, Action<Exception> callback)
        {
            MinevioStore.Run(() => _store.Update(data =>
            {
                var comment = MinevioStore.Find(data, "comments", commentId);
                var root = MinevioStore.Find(data, MinevioJson.ItemsList((int)comment["rootType"]), (long)comment["root"]);
                if (!((bool?)root["question"] ?? false))
                {
                    throw new MinevioServerException(4000, "Not a question: " + root["id"]);
                }

                if (itemType == "helpful")
                {
                    var helpful = ((JArray)root["helpful"] ?? new JArray()).Select(h => (long)h).Where(h => h != commentId).ToList();
                    if (mark)
                    {
                        helpful.Add(commentId);
                    }

                    root["helpful"] = new JArray(helpful);
                }
                else
                {
                    root["answer"] = mark ? (JToken)commentId : null;
                }
            }), callback);
        }

        public void StopActivity(int itemType, long itemId, Action<Exception> callback)
        {
            MinevioStore.Run(() => _store.Update(data =>
            {
                FindLikeable(data, itemType, itemId)["following"] = false;
            }), callback);
        }

        public void CreateOutcome(MinevioObjectId objectId, bool isComment, OutcomeTypes outcomeType, string note, long[] userIds, string shareMessage, string updatedUrl,
                                  Action<Exception> callback)
        {
            MinevioStore.Run(() => _store.Update(data =>
            {
                FindLikeable(data, isComment ? MinevioObjectTypes.Comment : objectId.Type, objectId.Id);
                AddOutcome(data, objectId.Id, isComment, outcomeType, note, userIds, shareMessage, updatedUrl, null);
            }), callback);
        }

        public void CreateOutcomeSuccessor(long outcomeId, OutcomeTypes outcomeType, string note, long[] userIds, string shareMessage, Action<Exception> callback)
        {
            MinevioStore.Run(() => _store.Update(data =>
            {
                var outcome = MinevioStore.Find(data, "outcomes", outcomeId);
                AddOutcome(data, (long)outcome["item"], (bool)outcome["isComment"], outcomeType, note, userIds, shareMessage, null, outcomeId);
            }), callback);
        }

        public void RemoveOutcome(long outcomeId, Action<Exception> callback)
        {
            MinevioStore.Run(() => _store.Update(data => MinevioStore.Find(data, "outcomes", outcomeId).Remove()), callback);
        }

        public void UpdateOutcomeParticipants(long outcomeId, long[] userIds, Action<Exception> callback)
        {
            MinevioStore.Run(() => _store.Update(data =>
            {
                MinevioStore.Find(data, "outcomes", outcomeId)["participants"] = new JArray(userIds ?? new long[0]);
            }), callback);
        }

        /// <summary>
        /// The discussions already made from the mail with the message id.
        /// </summary>
        public IEnumerable<MinevioDiscussionInfo> GetDiscussionByMessageId(string messageId)
        {
            return _store.Read(data => MinevioStore.List(data, "discussions").OfType<JObject>()
                                                   .Where(d => messageId != null && (string)d["messageId"] == messageId)
                                                   .Select(d => new MinevioDiscussionInfo(MinevioJson.Url(data, "discussions", (long)d["id"]), PlaceName(data, d),
                                                                                          ((DateTime?)d["created"] ?? DateTime.MinValue).ToLocalTime()))
                                                   .ToList());
        }

        private MinevioObjectId AddDiscussion(JObject data, CreateItemProperties properties)
        {
            long id = MinevioStore.NewId(data);
            long me = MinevioJson.Me(data);
            long place = properties.VisibilityType == DiscussionVisibilityTypes.Place && properties.FolderId != null ? properties.FolderId.Id : 0;
            if (place != 0)
            {
                MinevioStore.Find(data, "places", place);
            }

            var recipients = properties.VisibilityType == DiscussionVisibilityTypes.Private && properties.RecipientIds != null
                                 ? properties.RecipientIds.Select(r => r.Id).ToArray()
                                 : new long[0];
            var converted = properties as ConvertedDiscussionProperties;
            var discussion = new JObject
            {
                { "id", id },
                { "subject", properties.Subject },
                { "html", properties.HtmlBody },
                { "author", me },
                { "created", MinevioStore.Now() },
                { "visibility", MinevioJson.Visibility(properties.VisibilityType) },
                { "place", place },
                { "recipients", new JArray(recipients) },
                { "categories", new JArray((properties.Categories ?? new MinevioCategory[0]).Select(c => c.Name)) },
                { "tags", new JArray(properties.Tags ?? new string[0]) },
                { "question", properties.MarkAsQuestion },
                { "messageId", converted == null ? null : converted.MessageId },
                { "attachments", new JArray(SaveAttachments(id, properties.Attachments)) }
            };
            MinevioStore.List(data, "discussions").Add(discussion);
            if (converted != null)
            {
                foreach (var part in converted.SplittedEmail ?? new List<EmailThread>())
                {
                    // A sender who is one of the people writes as that person, anyone else as a guest.
                    var person = part.Sender == null ? null : MinevioStore.List(data, "people").OfType<JObject>()
                        .FirstOrDefault(p => string.Equals((string)p["email"], part.Sender.Email, StringComparison.OrdinalIgnoreCase));
                    AddCommentRecord(data, id, MinevioObjectTypes.Discussion, id, part.HtmlBody, person != null || part.Sender == null ? null : part.Sender.DisplayName, null,
                                     person == null ? (long?)null : (long)person["id"]);
                }

                if (converted.CommentAttachments != null && converted.CommentAttachments.Length > 0)
                {
                    AddCommentRecord(data, id, MinevioObjectTypes.Discussion, id, string.Empty, null, converted.CommentAttachments);
                }
            }

            string url = MinevioJson.Url(data, "discussions", id);
            MinevioJson.AddActivity(data, "post", MinevioObjectTypes.Discussion, id, properties.Subject, url, recipients);
            long browseId = place == 0 ? 0 : (long?)MinevioStore.Find(data, "places", place)["browseId"] ?? 0;
            return new MinevioObjectId(id, MinevioObjectTypes.Discussion, browseId);
        }

        private MinevioObjectId AddComment(JObject data, ReplyItemProperties reply)
        {
            int rootType = int.Parse(reply.RootItemType);
            long rootId = long.Parse(reply.RootItemId);
            var root = MinevioStore.Find(data, MinevioJson.ItemsList(rootType), rootId);
            long parent = string.IsNullOrEmpty(reply.ItemId) ? rootId : long.Parse(reply.ItemId);
            long id = AddCommentRecord(data, rootId, rootType, parent, reply.HtmlBody, null, reply.Attachments);
            var mentioned = new List<long> { (long)root["author"] };
            MinevioJson.AddActivity(data, "reply", MinevioObjectTypes.Comment, id, (string)root["subject"] ?? (string.IsNullOrEmpty(reply.Subject) ? CommonUtils.StripHtml((string)root["html"]) : reply.Subject),
                                    MinevioJson.Url(data, MinevioJson.ItemsList(rootType), rootId) + "#comment-" + id, mentioned);
            long browseId;
            long.TryParse(reply.BrowseId, out browseId);
            return new MinevioObjectId(id, MinevioObjectTypes.Comment, browseId);
        }

        private long AddCommentRecord(JObject data, long rootId, int rootType, long parent, string html, string guestName, SolvaTraAttachment[] attachments, long? author = null)
        {
            long id = MinevioStore.NewId(data);
            MinevioStore.List(data, "comments").Add(new JObject
            {
                { "id", id },
                { "root", rootId },
                { "rootType", rootType },
                { "parent", parent },
                { "author", author ?? MinevioJson.Me(data) },
                { "guestName", guestName },
                { "html", html },
                { "created", MinevioStore.Now() },
                { "attachments", new JArray(SaveAttachments(id, attachments)) }
            });
            return id;
        }

        private IEnumerable<JObject> SaveAttachments(long itemId, SolvaTraAttachment[] attachments)
        {
            foreach (var attachment in attachments ?? new SolvaTraAttachment[0])
            {
                string target = Path.Combine(_store.FilesPath, itemId.ToString(), attachment.FileName);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(attachment.FilePath, target, true);
                yield return new JObject { { "name", attachment.FileName }, { "mimeType", attachment.MimeType }, { "contentId", attachment.ContentId }, { "path", target } };
            }
        }

        private static JObject FindLikeable(JObject data, int itemType, long itemId)
        {
            return MinevioStore.Find(data, itemType == MinevioObjectTypes.Comment ? "comments" : MinevioJson.ItemsList(itemType), itemId);
        }

        private static void AddOutcome(JObject data, long itemId, bool isComment, OutcomeTypes outcomeType, string note, long[] userIds, string shareMessage, string updatedUrl,
                                       long? predecessor)
        {
            MinevioStore.List(data, "outcomes").Add(new JObject
            {
                { "id", MinevioStore.NewId(data) },
                { "item", itemId },
                { "isComment", isComment },
                { "type", outcomeType.ToString() },
                { "note", note },
                { "participants", new JArray(userIds ?? new long[0]) },
                { "shareMessage", shareMessage },
                { "updatedUrl", updatedUrl },
                { "predecessor", predecessor },
                { "author", MinevioJson.Me(data) },
                { "created", MinevioStore.Now() }
            });
        }

        private static string PlaceName(JObject data, JObject discussion)
        {
            long place = (long?)discussion["place"] ?? 0;
            var found = MinevioStore.List(data, "places").OfType<JObject>().FirstOrDefault(p => (long?)p["id"] == place);
            return found == null ? (string)data["server"]?["displayName"] : (string)found["name"];
        }
    }
}
