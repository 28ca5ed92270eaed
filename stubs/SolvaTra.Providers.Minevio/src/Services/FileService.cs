// Stand-in for the collaboration server's document store: the "files" of the local data file, their content on disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Exceptions;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.Documents;

namespace SolvaTra.Providers.Minevio.Services
{
    public class FileService : IFileService
    {
        private const int CopyBufferSize = 64 * 1024;

        private readonly MinevioStore _store;
        private readonly string _providerId;

        internal FileService(MinevioStore store, string providerId)
        {
            _store = store;
            _providerId = providerId;
        }

        public void DownloadDocument(string documentId, string targetPath, IOperationHandle operationFlags, Action<string, Exception> callback)
        {
            MinevioStore.Run(operationFlags, () =>
            {
                string source = _store.Read(data =>
                {
                    var file = MinevioStore.List(data, "files").OfType<JObject>().FirstOrDefault(f => (string)f["id"] == documentId);
                    if (file == null)
                    {
                        throw new MinevioServerException(4035, "No document " + documentId);
                    }

                    return (string)file["path"];
                });
                Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
                File.Copy(source, targetPath, true);
                return targetPath;
            }, callback);
        }
    
        public void ValidateBeforePublish(string filePath, string title, CollaborationInfo collaborationInfo, string[] tags, long[] categoriesIds,
                                          IOperationHandle operationHandle, Action<PublishValidationResult, Exception> callback)
        {
            MinevioStore.Run(operationHandle, () => _store.Read(data => new PublishValidationResult(Validate(data, filePath, title, collaborationInfo, categoriesIds, null).ToArray())), callback);
        }

        public void PublishDocument(string filePath, string uploadKey, string title, CollaborationInfo collaborationInfo, string description, string[] tags,
                                    long[] categoriesIds, bool isNewVersion, IOperationHandle operationHandle,
                                    Action<MinevioDocumentMetadata, OnlineCollaborators, Exception> callback)
        {
            // The callback is called after a cancel too (with no document), so the uploader learns that the upload ended.
            MinevioStore.Run(null, () =>
            {
                long bytesPerSecond = 0;
                var errors = _store.Read(data =>
                {
                    bytesPerSecond = (long?)data["server"]?["uploadBytesPerSecond"] ?? 0;
                    if (isNewVersion && !MinevioStore.List(data, "files").OfType<JObject>().Any(f => (string)f["key"] == uploadKey))
                    {
                        throw new MinevioServerException(4035, "No document uploaded as " + uploadKey);
                    }

                    return Validate(data, filePath, title, collaborationInfo, categoriesIds, uploadKey).ToArray();
                });
                if (errors.Length > 0)
                {
                    throw new MinevioServerException(4000, string.Join("; ", errors));
                }

                string fileName = Path.GetFileName(filePath);
                string target = Path.Combine(_store.FilesPath, "documents", uploadKey, fileName);
                if (!Upload(filePath, target, operationHandle, bytesPerSecond))
                {
                    return null;
                }

                return _store.Update(data =>
                {
                    var files = MinevioStore.List(data, "files");
                    var file = files.OfType<JObject>().FirstOrDefault(f => (string)f["key"] == uploadKey);
                    if (file == null)
                    {
                        file = new JObject { { "id", MinevioStore.NewId(data).ToString() }, { "key", uploadKey }, { "author", MinevioJson.Me(data) }, { "created", MinevioStore.Now() } };
                        files.Add(file);
                    }

                    var visibility = collaborationInfo == null ? DiscussionVisibilityTypes.EntireCommunity : collaborationInfo.VisibilityType;
                    file["version"] = ((int?)file["version"] ?? 0) + 1;
                    file["title"] = title;
                    file["name"] = fileName;
                    file["description"] = description;
                    file["tags"] = new JArray(tags ?? new string[0]);
                    file["categories"] = new JArray(categoriesIds ?? new long[0]);
                    file["visibility"] = MinevioJson.Visibility(visibility);
                    file["place"] = visibility == DiscussionVisibilityTypes.Place ? collaborationInfo.Container.Id.Id : 0;
                    file["people"] = new JArray(visibility == DiscussionVisibilityTypes.Private ? collaborationInfo.People.Select(p => p.Id.Id) : new long[0]);
                    file["path"] = target;
                    file["modified"] = MinevioStore.Now();

                    long id = long.Parse((string)file["id"]);
                    string url = MinevioJson.Url(data, "files", id);
                    MinevioJson.AddActivity(data, isNewVersion ? "update" : "post", MinevioObjectTypes.Document, id, title, url, file["people"].Select(p => (long)p));
                    return Tuple.Create(new MinevioDocumentMetadata(_providerId, (string)file["id"], fileName, url), Collaborators(data, file));
                });
            }, (Tuple<MinevioDocumentMetadata, OnlineCollaborators> result, Exception e) => callback(result == null ? null : result.Item1, result == null ? null : result.Item2, e));
        }

        /// <summary>
        /// What the server refuses: a missing or too big file, no title, an unknown place, person or category, or a title already used in the same place
        /// by another document than the one uploaded under uploadKey.
        /// </summary>
        private static IEnumerable<string> Validate(JObject data, string filePath, string title, CollaborationInfo collaborationInfo, long[] categoriesIds, string uploadKey)
        {
            var file = new FileInfo(filePath);
            long maxFileSize = (long?)data["server"]?["maxFileSize"] ?? 50L * 1024 * 1024;
            if (!file.Exists)
            {
                yield return "The file does not exist: " + filePath;
            }
            else if (file.Length > maxFileSize)
            {
                yield return string.Format("The file is bigger than {0} bytes", maxFileSize);
            }

            if (string.IsNullOrWhiteSpace(title))
            {
                yield return "The document has no title";
            }

            long place = 0;
            if (collaborationInfo != null && collaborationInfo.VisibilityType == DiscussionVisibilityTypes.Place)
            {
                place = collaborationInfo.Container == null ? 0 : collaborationInfo.Container.Id.Id;
                if (!MinevioStore.List(data, "places").OfType<JObject>().Any(p => (long?)p["id"] == place))
                {
                    yield return "Unknown place: " + collaborationInfo.Container;
                }
            }

            if (collaborationInfo != null && collaborationInfo.VisibilityType == DiscussionVisibilityTypes.Private)
            {
                if (collaborationInfo.People.Length == 0)
                {
                    yield return "No people to share the document with";
                }

                foreach (var person in collaborationInfo.People.Where(p => !MinevioStore.List(data, "people").OfType<JObject>().Any(o => (long?)o["id"] == p.Id.Id)))
                {
                    yield return "Unknown person: " + person.Name;
                }
            }

            var categories = MinevioStore.List(data, "categories").OfType<JObject>().Select(c => (long?)c["id"]).ToList();
            foreach (long categoryId in (categoriesIds ?? new long[0]).Where(c => !categories.Contains(c)))
            {
                yield return "Unknown category: " + categoryId;
            }

            if (!string.IsNullOrWhiteSpace(title) &&
                MinevioStore.List(data, "files").OfType<JObject>().Any(f => string.Equals((string)f["title"], title.Trim(), StringComparison.CurrentCultureIgnoreCase) &&
                                                                            ((long?)f["place"] ?? 0) == place && (uploadKey == null || (string)f["key"] != uploadKey)))
            {
                yield return string.Format("A document named \"{0}\" already exists there", title.Trim());
            }
        }

        /// <summary>
        /// Copies the file to the server's store, reporting the share done, at most bytesPerSecond fast (the
        /// server's uploadBytesPerSecond, 0 for no limit); false when canceled on the way.
        /// </summary>
        private static bool Upload(string filePath, string target, IOperationHandle operationHandle, long bytesPerSecond)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            using (var source = File.OpenRead(filePath))
            using (var destination = File.Create(target))
            {
                var buffer = new byte[CopyBufferSize];
                long done = 0;
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (operationHandle != null && operationHandle.IsCanceled)
                    {
                        break;
                    }

                    destination.Write(buffer, 0, read);
                    done += read;
                    if (bytesPerSecond > 0)
                    {
                        Thread.Sleep((int)(read * 1000L / bytesPerSecond));
                    }
                    if (operationHandle != null)
                    {
                        operationHandle.ReportProgress(source.Length == 0 ? 1 : (double)done / source.Length);
                    }
                }
            }

            if (operationHandle != null && operationHandle.IsCanceled)
            {
                File.Delete(target);
                if (!Directory.EnumerateFileSystemEntries(Path.GetDirectoryName(target)).Any())
                {
                    Directory.Delete(Path.GetDirectoryName(target));
                }

                return false;
            }

            return true;
        }

        private static OnlineCollaborators Collaborators(JObject data, JObject file)
        {
            long place = (long?)file["place"] ?? 0;
            var placeJson = MinevioStore.List(data, "places").OfType<JObject>().FirstOrDefault(p => (long?)p["id"] == place);
            var container = placeJson == null
                                ? null
                                : new MinevioContainer(new MinevioObjectId(place, MinevioObjectTypes.Container, (long?)placeJson["browseId"] ?? 0)) { Name = (string)placeJson["name"] };
            var people = ((JArray)file["people"] ?? new JArray()).Select(p => MinevioJson.Person(MinevioStore.Find(data, "people", (long)p))).ToArray();
            return new OnlineCollaborators(container, people);
        }
    }
}
