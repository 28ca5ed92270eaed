namespace SolvaTra.Outlook.Common
{
    /// <summary>
    /// The image cache the add-in gives the context (SolvaTraContext.ImageCacheManager).
    /// </summary>
    public interface IImageCacheManager : SolvaTra.Common.Cache.IImageCacheManager
    {
    }
}
