using System;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A discussion already made from a mail: where it is and when it was made.
    /// </summary>
    public class MinevioDiscussionInfo
    {
        public MinevioDiscussionInfo(string url, string containerName, DateTime creationDate)
        {
            Url = url;
            ContainerName = containerName;
            CreationDate = creationDate;
        }

        public string Url { get; private set; }

        public string ContainerName { get; private set; }

        public DateTime CreationDate { get; private set; }
    }
}
