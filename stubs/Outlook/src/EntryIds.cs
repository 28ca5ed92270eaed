// Stands in for the mail client's object model: reads the local store's entry ids.
using System.Text;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The local store's entry ids are the upper-case hex of "kind:store/relative/path"; the client
    /// reads them to find a folder's store and parent folder.
    /// </summary>
    internal static class EntryIds
    {
        public static bool TryDecode(string entryId, out string storeName, out string relativePath)
        {
            storeName = null;
            relativePath = null;
            if (string.IsNullOrEmpty(entryId) || entryId.Length % 2 != 0)
            {
                return false;
            }
            var bytes = new byte[entryId.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(entryId.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out bytes[i]))
                {
                    return false;
                }
            }
            string text = Encoding.UTF8.GetString(bytes);
            int slash = text.IndexOf('/');
            if (text.Length < 3 || text[1] != ':' || slash < 2)
            {
                return false;
            }
            storeName = text.Substring(2, slash - 2);
            relativePath = text.Substring(slash + 1);
            return true;
        }

        public static string EncodeFolder(string storeName, string relativePath)
        {
            var builder = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes("F:" + storeName + "/" + relativePath))
            {
                builder.Append(b.ToString("X2"));
            }
            return builder.ToString();
        }
    }
}
