// Stand-in for the collaboration server's database: the file <AppDataPath>/Minevio/<account id>.json (layout in the README).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolvaTra.Common.Exceptions;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Providers.Minevio
{
    internal sealed class MinevioStore
    {
        private readonly object _sync = new object();

        public MinevioStore(string uniqueId)
        {
            DataPath = Path.Combine(CommonUtils.AppDataPath, "Minevio", uniqueId + ".json");
        }

        public string DataPath { get; private set; }

        public string FilesPath
        {
            get { return Path.Combine(Path.GetDirectoryName(DataPath), Path.GetFileNameWithoutExtension(DataPath) + "-files"); }
        }

        public bool Exists
        {
            get { return File.Exists(DataPath); }
        }

        public T Read<T>(Func<JObject, T> reader)
        {
            lock (_sync)
            {
                return reader(Load());
            }
        }

        public T Update<T>(Func<JObject, T> change)
        {
            lock (_sync)
            {
                var data = Load();
                T result = change(data);
                File.WriteAllText(DataPath, data.ToString(Formatting.Indented));
                return result;
            }
        }

        public void Update(Action<JObject> change)
        {
            Update(data =>
            {
                change(data);
                return true;
            });
        }

        public static JArray List(JObject data, string name)
        {
            var list = data[name] as JArray;
            if (list == null)
            {
                list = new JArray();
                data[name] = list;
            }

            return list;
        }

        public static JObject Find(JObject data, string listName, long id)
        {
            var item = List(data, listName).OfType<JObject>().FirstOrDefault(o => (long?)o["id"] == id);
            if (item == null)
            {
                throw new MinevioServerException(4035, string.Format("Not found in {0}: {1}", listName, id));
            }

            return item;
        }

        public static long NewId(JObject data)
        {
            long next = (long?)data["nextId"] ?? 1000;
            data["nextId"] = next + 1;
            return next;
        }

        public static string Now()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
        }

        /// <summary>
        /// Runs the work on a worker thread and hands its result to the callback there, unless the operation was canceled.
        /// </summary>
        public static void Run<T>(IOperationHandle operationHandle, Func<T> work, Action<T, Exception> callback)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                T result = default(T);
                Exception error = null;
                try
                {
                    result = work();
                }
                catch (Exception e)
                {
                    error = e;
                }

                if (operationHandle == null || !operationHandle.IsCanceled)
                {
                    callback(result, error);
                }
            });
        }

        public static void Run(Action work, Action<Exception> callback)
        {
            Run(null, () =>
            {
                work();
                return true;
            }, (done, e) => callback(e));
        }

        private JObject Load()
        {
            if (!File.Exists(DataPath))
            {
                throw new MinevioServerException(503, "No server data at " + DataPath);
            }

            return JObject.Parse(File.ReadAllText(DataPath));
        }
    }
}
