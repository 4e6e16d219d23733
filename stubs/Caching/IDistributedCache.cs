// Stand-in for Volo.Abp.Caching's IDistributedCache<TCacheItem> (not served here).
using Microsoft.Extensions.Caching.Distributed;

namespace Volo.Abp.Caching;

/// <summary>
/// Unlike ABP's interface, this declares only get, set and remove, with no optional parameters.
/// </summary>
public interface IDistributedCache<TCacheItem>
    where TCacheItem : class
{
    Task<TCacheItem> GetAsync(string key);

    Task SetAsync(string key, TCacheItem value, DistributedCacheEntryOptions options);

    Task RemoveAsync(string key);
}
