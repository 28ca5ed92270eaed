// Stand-in for the collaboration server's document store: the "files" of the local data file, their content on disk.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SolvaTra.Common.Interfaces;

namespace SolvaTra.Providers.Minevio.Services
{
    public class FileService : IFileService
    {
        private readonly MinevioStore _store;

        internal FileService(MinevioStore store)
        {
            _store = store;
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
    }
}
