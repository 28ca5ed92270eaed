/*
 * Keeps up to 20 recently added JView items in memory, each findable under several string keys:
 * the caller's cache id, the item's own CacheId and the CacheId of each of its comments. A linked
 * list holds items oldest first for eviction, while a dictionary maps every key to a wrapper
 * recording when the item was cached. Adding first drops any item already stored under the given
 * id, then appends, evicts and indexes.
 */
using System;
using System.Collections.Generic;
using SolvaTra.Common.Utilities;
using EltaRel.Components.JView.JsonWrap;

namespace EltaRel.Components.JView
{
	internal sealed class JViewItemsCache
	{
		public void AddJViewItem(IJViewJson jViewItem, string cacheId)
		{
			ArgChecker.AssertArgNotNull(jViewItem, "jViewItem");
			HandleCacheList(cacheId, jViewItem);
			AddItemToCache(cacheId, jViewItem);
		}

		public IJViewJson GetJViewItem(string cacheId, out TimeSpan cacheAge)
		{
			// TimeSpan.MaxValue marks a miss; a null or empty id and an unknown id both return
			// null.
			cacheAge = TimeSpan.MaxValue;
			if(!cacheId.IsNullOrEmpty())
				{
				JViewCachedItem cachedItem;
				if(_cachedItems.TryGetValue(cacheId, out cachedItem))
					{
					cacheAge = DateTime.UtcNow - cachedItem.CacheTime;
					return cachedItem.JViewItem;
					}
				}
			return null;
		}

		public void RemoveJViewItem(IJViewJson jViewItem)
		{
			RemoveCachedItem(jViewItem);
		}

		private void HandleCacheList(string cacheId, IJViewJson jViewItem)
		{
			JViewCachedItem cachedItem;
			if(_cachedItems.TryGetValue(cacheId, out cachedItem))
				{
				// The previous item is removed under all its keys before the new one is indexed.
				RemoveCachedItem(cachedItem.JViewItem);
				}
			_cachedItemsList.AddLast(jViewItem);
			if(_cachedItemsList.Count > CacheSize)
				{
				// The count can exceed CacheSize by only one here, so dropping the list head, the
				// oldest item, restores the limit.
				RemoveCachedItem();
				}
		}

		private void RemoveCachedItem()
		{
			var removedItem = _cachedItemsList.First.Value;
			RemoveCachedItem(removedItem);
		}

		private void RemoveCachedItem(IJViewJson jViewItem)
		{
			_cachedItemsList.Remove(jViewItem);
			// This reads back the caller's id that AddItemToCache wrote into the JSON, so every
			// key can be cleared from the item alone.
			var cacheId = jViewItem.Json.TryGetString("cacheId", false);
			if(!cacheId.IsNullOrEmpty())
				{
				_cachedItems.Remove(cacheId);
				}
			cacheId = jViewItem.CacheId;
			if(!cacheId.IsNullOrEmpty())
				{
				_cachedItems.Remove(cacheId);
				var comments = jViewItem.Comments;
				if(comments != null && comments.Length != 0)
					{
					foreach(var comment in comments)
						{
						var commentCacheId = comment.CacheId;
						if(!commentCacheId.IsNullOrEmpty())
							{
							_cachedItems.Remove(commentCacheId);
							}
						}
					}
				}
		}

		private void AddItemToCache(string cacheId, IJViewJson jViewItem)
		{
			var cachedItem = new JViewCachedItem(jViewItem);
			// The id is stored in the item's JSON so that RemoveCachedItem can find this key
			// later.
			jViewItem.Json["cacheId"] = JsonObject.Create(cacheId);
			_cachedItems[cacheId] = cachedItem;
			_cachedItems[jViewItem.CacheId] = cachedItem;
			var comments = jViewItem.Comments;
			if(comments != null && comments.Length != 0)
				{
				foreach(var comment in comments)
					{
					var commentCacheId = comment.CacheId;
					if(!commentCacheId.IsNullOrEmpty())
						{
						_cachedItems[commentCacheId] = cachedItem;
						}
					}
				}
		}

		private sealed class JViewCachedItem
		{
			public JViewCachedItem(IJViewJson jViewItem)
			{
				JViewItem = jViewItem;
				CacheTime = DateTime.UtcNow;
			}
			public IJViewJson JViewItem { get; private set; }
			public DateTime CacheTime { get; private set; }
		}

		private const int CacheSize = 20;
		private readonly Dictionary<string, JViewCachedItem> _cachedItems = new Dictionary<string, JViewCachedItem>();
		private readonly LinkedList<IJViewJson> _cachedItemsList = new LinkedList<IJViewJson>();
	}
}
