// Stand-in for Volo.Abp.Caching (not served here): a typed cache that hands on to the served
// in-memory IDistributedCache, so entry options such as the expiry really apply.
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Json;
using Volo.Abp.Modularity;

namespace Volo.Abp.Caching;

/// <summary>
/// Typed cache over the in-memory IDistributedCache that stores items as UTF-8 JSON under a key
/// prefixed with the item type's full name, so equal keys of different item types don't collide.
/// </summary>
[DependsOn(typeof(AbpJsonModule))]
public class AbpCachingModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddDistributedMemoryCache();
        context.Services.AddSingleton(typeof(IDistributedCache<>), typeof(DistributedCache<>));
    }
}

public interface IDistributedCache<TCacheItem> where TCacheItem : class
{
    Task<TCacheItem?> GetAsync(string key);

    Task SetAsync(string key, TCacheItem value, DistributedCacheEntryOptions? options = null);
}

public class DistributedCache<TCacheItem> : IDistributedCache<TCacheItem> where TCacheItem : class
{
    private readonly IDistributedCache _cache;
    private readonly IJsonSerializer _serializer;

    public DistributedCache(IDistributedCache cache, IJsonSerializer serializer)
    {
        _cache = cache;
        _serializer = serializer;
    }

    private static string Normalize(string key) => $"c:{typeof(TCacheItem).FullName},k:{key}";

    public async Task<TCacheItem?> GetAsync(string key)
    {
        var bytes = await _cache.GetAsync(Normalize(key));
        return bytes == null ? null : _serializer.Deserialize<TCacheItem>(Encoding.UTF8.GetString(bytes));
    }

    public Task SetAsync(string key, TCacheItem value, DistributedCacheEntryOptions? options = null) =>
        _cache.SetAsync(Normalize(key), Encoding.UTF8.GetBytes(_serializer.Serialize(value)),
            options ?? new DistributedCacheEntryOptions());
}
