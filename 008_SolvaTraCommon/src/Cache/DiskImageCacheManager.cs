using System.IO;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Cache
{
    /// <summary>
    /// Hands out caches over the image folder in the local data folder; each cache is disposed by
    /// its user, the images stay.
    /// </summary>
    public class DiskImageCacheManager : IImageCacheManager
    {
        private readonly string _folder = Path.Combine(CommonUtils.BigAppDataPath, "ImageCache");

        public DiskImageCache GetCache()
        {
            return new DiskImageCache(_folder);
        }
    }
}
