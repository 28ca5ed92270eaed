using System.IO;
using System.Linq;

namespace SolvaTra.Common.Utilities
{
    public static class PathHelper
    {
        private static readonly char[] IllegalCharacters = Path.GetInvalidFileNameChars().Union("<>:\"/\\|?*").ToArray();

        /// <summary>
        /// The text without the characters a file name may not hold (on any system the file may go to).
        /// </summary>
        public static string RemoveIllegalCharacters(string fileName)
        {
            return fileName == null ? null : new string(fileName.Where(c => c >= ' ' && !IllegalCharacters.Contains(c)).ToArray());
        }
    }
}
