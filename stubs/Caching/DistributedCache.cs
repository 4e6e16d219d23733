// Stand-in for Volo.Abp.Caching's DistributedCache<TCacheItem> (not served here): the items as JSON in
// the distributed cache of Microsoft.Extensions.Caching (in memory here), keyed by item type and key.
using System.Text.Json;
using Microsoft.Extensions.Caching.Distributed;

namespace Volo.Abp.Caching;

public class DistributedCache<TCacheItem> : IDistributedCache<TCacheItem>
    where TCacheItem : class
{
    private readonly IDistributedCache _cache;

    public DistributedCache(IDistributedCache cache)
    {
        _cache = cache;
    }

    public async Task<TCacheItem> GetAsync(string key)
    {
        var bytes = await _cache.GetAsync(NormalizeKey(key));
        return bytes == null ? null : JsonSerializer.Deserialize<TCacheItem>(bytes);
    }

    public Task SetAsync(string key, TCacheItem value, DistributedCacheEntryOptions options)
    {
        return _cache.SetAsync(NormalizeKey(key), JsonSerializer.SerializeToUtf8Bytes(value), options);
    }

    public Task RemoveAsync(string key)
    {
        return _cache.RemoveAsync(NormalizeKey(key));
    }

    private static string NormalizeKey(string key)
    {
        return $"c:{typeof(TCacheItem).FullName},k:{key}";
    }
}
