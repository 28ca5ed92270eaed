using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Components.Indexing.Entities;
using System;

namespace IndexMessages
{
    internal sealed class IndexMessageRequest
    {
        private IndexMessageRequestType _requestType;

        private string _itemId;

        private string _storeId;

        private string _parentId;

        public IndexMessageRequestType GetRequestType()
        {
            return _requestType;
        }

        public string GetItemId()
        {
            return _itemId;
        }

        public string GetStoreId()
        {
            return _storeId;
        }

        public string GetParentId()
        {
            return _parentId;
        }

        public IndexMessageRequest(string profileName, string uniqueId)
        {
            ArgChecker.AssertArgNotNullOrEmpty(profileName, "profileName");
            ArgChecker.AssertArgNotNullOrEmpty(uniqueId, "uniqueId");
            this._requestType = IndexMessageRequestType.Index;
            this._itemId = profileName;
            this._storeId = uniqueId;
        }

        public IndexMessageRequest(string profileName, string uniqueId, string indexDBPath)
        {
            ArgChecker.AssertArgNotNullOrEmpty(profileName, "profileName");
            ArgChecker.AssertArgNotNullOrEmpty(uniqueId, "uniqueId");
            this._requestType = IndexMessageRequestType.Update;
            this._itemId = profileName;
            this._storeId = uniqueId;
            this._parentId = indexDBPath;
        }

        public IndexMessageRequest(IndexMessageRequestType indexType, string profileName, string uniqueId)
        {
            ArgChecker.AssertArgNotNullOrEmpty(profileName, "profileName");
            ArgChecker.AssertArgNotNullOrEmpty(uniqueId, "uniqueId");
            this._requestType = indexType;
            this._itemId = profileName;
            this._storeId = uniqueId;
        }

        public override string ToString()
        {
            return string.Format("Index Type = {0} is for IndexDBPath = {1} UniqueId = {2}",
                                    this.GetRequestType(),
                                    this.GetItemId(),
                                    this.GetStoreId());
        }
    }
}
