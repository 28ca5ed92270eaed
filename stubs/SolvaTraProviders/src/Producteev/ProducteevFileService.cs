// Stand-in for the Producteev file service: uploaded files are copied under <AppDataPath>/Producteev/files.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Providers.Producteev
{
    public class ProducteevFileService
    {
        private readonly string _networkId;

        internal ProducteevFileService(string networkId)
        {
            _networkId = networkId;
        }

        public JsonObject UploadFileSync(string filePath, IOperationHandle operationHandle)
        {
            ProducteevTaskService.ThrowIfCanceled(operationHandle);
            string id = ProducteevStore.NewId();
            string target = Path.Combine(ProducteevStore.FilesPath, id, Path.GetFileName(filePath));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(filePath, target);
            return new JsonObject(ProducteevStore.Update(data =>
            {
                var network = ProducteevStore.Network(data, _networkId);
                var file = new JObject
                {
                    { "id", id },
                    { "title", Path.GetFileName(filePath) },
                    { "size", new FileInfo(target).Length },
                    { "path", target }
                };
                ProducteevStore.List(network, "files").Add(file);
                return new JObject { { "file", ProducteevJson.File(network, file) } };
            }));
        }

        public void UploadFile(string filePath, IOperationHandle operationHandle, Action<JsonObject, Exception> callback)
        {
            ProducteevTaskService.Run(operationHandle, () => UploadFileSync(filePath, operationHandle), callback);
        }

        /// <summary>
        /// Deletes a file that no note uses yet.
        /// </summary>
        public void DeleteFile(string fileId, Action<Exception> callback)
        {
            ProducteevTaskService.Run(null, () => ProducteevStore.Update(data =>
            {
                var network = ProducteevStore.Network(data, _networkId);
                var file = ProducteevStore.Find(network, "files", fileId);
                if (ProducteevStore.List(network, "notes").OfType<JObject>().Any(n => ProducteevJson.Ids(n, "files").Contains(fileId)))
                {
                    throw new ProducteevServerException(409, "File is attached to a note: " + fileId);
                }

                file.Remove();
                Directory.Delete(Path.GetDirectoryName((string)file["path"]), true);
                return true;
            }), (bool done, Exception e) => callback(e));
        }
    }
}
