// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System;
using System.Text;

namespace SolvatraRedLib
{
    /// <summary>
    /// Entry ids are the upper-case hex of "kind:store/relative/path" (UTF-8), so they are stable,
    /// can be resolved without an index, and change when a message moves, as MAPI entry ids do.
    /// </summary>
    internal static class EntryIdCodec
    {
        public const char StoreKind = 'S';
        public const char FolderKind = 'F';
        public const char MessageKind = 'M';

        public static string Encode(char kind, string storeName, string relativePath)
        {
            var bytes = Encoding.UTF8.GetBytes(kind + ":" + storeName + "/" + (relativePath ?? string.Empty));
            var builder = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                builder.Append(b.ToString("X2"));
            }
            return builder.ToString();
        }

        public static byte[] ToBytes(string entryId)
        {
            if (string.IsNullOrEmpty(entryId) || entryId.Length % 2 != 0)
            {
                return null;
            }
            var bytes = new byte[entryId.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                // The hex parse accepts either case, so lower-case ids decode too, although Encode
                // always writes upper case.
                if (!byte.TryParse(entryId.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out bytes[i]))
                {
                    return null;
                }
            }
            return bytes;
        }

        public static bool TryDecode(string entryId, out char kind, out string storeName, out string relativePath)
        {
            kind = '\0';
            storeName = null;
            relativePath = null;
            var bytes = ToBytes(entryId);
            if (bytes == null)
            {
                return false;
            }
            string text;
            try
            {
                text = new UTF8Encoding(false, true).GetString(bytes);
            }
            catch (ArgumentException)
            {
                return false;
            }
            int slash = text.IndexOf('/');
            if (text.Length < 3 || text[1] != ':' || slash < 2)
            {
                return false;
            }
            kind = text[0];
            storeName = text.Substring(2, slash - 2);
            relativePath = text.Substring(slash + 1);
            return (kind == StoreKind || kind == FolderKind || kind == MessageKind) && storeName.Length > 0 &&
                   Array.IndexOf(relativePath.Split('/'), "..") < 0;
        }
    }
}
