using SolvaTra.Outlook.Common;
using Xunit;

namespace SolvaTra.Tests.OutlookCommon
{
    public class OutlookCacheTests
    {
        [Fact]
        public void ValuesSetInOneCacheAreReadByANewOne()
        {
            using (var cache = new OutlookCache())
            {
                cache.FullSocialPaneWidth = 321;
                cache.StoresData = new[] { new CachedStoreData("store-1", 4096) };
            }

            using (var cache = new OutlookCache())
            {
                Assert.Equal(321, cache.FullSocialPaneWidth);
                Assert.Equal("store-1", cache.StoresData[0].StoreId);
                Assert.Equal(4096, cache.StoresData[0].FileSize);
            }
        }
    }
}
