// Stand-in for the Producteev service's database: the file <AppDataPath>/Producteev.json (layout in the README).
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Providers.Producteev
{
    internal sealed class ProducteevStore
    {
        private static readonly object _sync = new object();

        public static string DataPath
        {
            get { return Path.Combine(CommonUtils.AppDataPath, "Producteev.json"); }
        }

        public static string FilesPath
        {
            get { return Path.Combine(CommonUtils.AppDataPath, "Producteev", "files"); }
        }

        public static bool Exists
        {
            get { return File.Exists(DataPath); }
        }

        public static T Read<T>(Func<JObject, T> reader)
        {
            lock (_sync)
            {
                return reader(Load());
            }
        }

        public static T Update<T>(Func<JObject, T> change)
        {
            lock (_sync)
            {
                var data = Load();
                T result = change(data);
                File.WriteAllText(DataPath, data.ToString(Formatting.Indented));
                return result;
            }
        }

        public static JObject Network(JObject data, string networkId)
        {
            var network = ((JArray)data["networks"] ?? new JArray()).OfType<JObject>().FirstOrDefault(n => (string)n["id"] == networkId);
            if (network == null)
            {
                throw new ProducteevServerException(404, "Network not found: " + networkId);
            }

            return network;
        }

        public static JArray List(JObject network, string name)
        {
            var list = network[name] as JArray;
            if (list == null)
            {
                list = new JArray();
                network[name] = list;
            }

            return list;
        }

        public static JObject Find(JObject network, string listName, string id)
        {
            var item = List(network, listName).OfType<JObject>().FirstOrDefault(o => (string)o["id"] == id);
            if (item == null)
            {
                throw new ProducteevServerException(404, string.Format("Not found in {0}: {1}", listName, id));
            }

            return item;
        }

        public static string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 24);
        }

        private static JObject Load()
        {
            if (!File.Exists(DataPath))
            {
                throw new ProducteevServerException(503, "No task service data at " + DataPath);
            }

            return JObject.Parse(File.ReadAllText(DataPath));
        }
    }
}
