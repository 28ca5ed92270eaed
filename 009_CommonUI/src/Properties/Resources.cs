/*
 * Lazily creates the one EmbeddedFileResourceManager, for the base name "CommonUI.Resources" in
 * this assembly, that CachedResources reads its images from.
 */
using System.Resources;

namespace CommonUI.Properties
{
    internal static class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new EmbeddedFileResourceManager("CommonUI.Resources", typeof(Resources).Assembly);
                }
                return _resourceManager;
            }
        }
    }
}
