/*
 * Gives components access to the shared DiskImageCache.
 */
namespace SolvaTra.Common.Cache
{
    public interface IImageCacheManager
    {
        DiskImageCache GetCache();
    }
}
