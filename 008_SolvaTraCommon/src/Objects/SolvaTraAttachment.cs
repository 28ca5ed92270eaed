using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A file to send with an item: saved at FilePath; ContentId is set when the body shows it inline.
    /// </summary>
    public class SolvaTraAttachment
    {
        public SolvaTraAttachment(string fileName, string filePath, int index, string mimeType, PerceivedType perceivedType, string contentId, long fileSize)
        {
            FileName = fileName;
            FilePath = filePath;
            Index = index;
            MimeType = mimeType;
            PerceivedType = perceivedType;
            ContentId = contentId;
            FileSize = fileSize;
        }

        public string FileName { get; private set; }

        public string FilePath { get; private set; }

        public int Index { get; private set; }

        public string MimeType { get; private set; }

        public PerceivedType PerceivedType { get; private set; }

        public string ContentId { get; private set; }

        public long FileSize { get; private set; }
    }
}
