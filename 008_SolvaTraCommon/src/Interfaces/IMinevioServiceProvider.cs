/*
 * One account at a service: its identity, server address, service version and current
 * ConnectionState. It also exposes the service objects that handle searches, users, content,
 * files, streams and places.
 */
using System;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces
{
    public interface IMinevioServiceProvider
    {
        string ProviderName { get; }

        ISearchService SearchService { get; }

        IUserService UserService { get; }

        string UniqueId { get; }

        ISocialProvider SocialService { get; }

        string DisplayName { get; }

        string AccountName { get; }

        string InstanceName { get; }

        Uri ServerUri { get; }

        Version ServiceVersion { get; }

        ConnectionState ConnectionState { get; }

        bool IsSupportsMinevioIdInPlace { get; }

        SbsServerInfo SbsServerInfo { get; }

        IContentService ContentService { get; }

        IFileService FileService { get; }

        IStreamsService StreamsService { get; }

        IPlaceService PlaceService { get; }

        /// <summary>
        /// Reads the server again; true when it answers. showErrors asks to tell the user why not.
        /// </summary>
        bool CheckProvider(bool showErrors);

        /// <summary>
        /// Reports the state through the callback rather than as a return value, unlike
        /// CheckProvider.
        /// </summary>
        void Ping(Action<ConnectionState> callback);

        string GetNotificationEmailPrefix();
    }
}
