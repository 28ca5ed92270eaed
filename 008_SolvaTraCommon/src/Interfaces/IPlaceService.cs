using System;
using System.Collections.Generic;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// The places (spaces, groups, blogs) of a service provider.
    /// </summary>
    public interface IPlaceService
    {
        /// <summary>
        /// The places the user last posted content of the type to, newest first, followed by the other places the user belongs to;
        /// with onlyMemberPlaces, recent places the user does not belong to are left out. The callback runs on a worker thread.
        /// </summary>
        void GetCombinedPlaces(bool onlyMemberPlaces, int contentType, IOperationHandle operationHandle, Action<List<MinevioContainer>, Exception> callback);

        /// <summary>
        /// The categories a discussion in the place may be filed under.
        /// </summary>
        void GetPlaceCategories(MinevioObjectId placeId, IOperationHandle operationHandle, Action<MinevioCategory[], Exception> callback);
    }
}
