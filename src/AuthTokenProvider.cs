/*
 * Supplies a DingTalk access token for a configured app. It reuses a token from the distributed
 * cache when one is present, and otherwise requests a fresh one through the Alibaba Cloud OAuth2
 * client. The app is picked from DingTalkOptions.Apps by key, and the cache key is built from that
 * app's ClientId. A fetched token is stored until shortly before it expires.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AlibabaCloud.OpenApiClient.Models;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp;
using Volo.Abp.Caching;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Json;

namespace IxvoLio.Abp.DingTalk;

public class AuthTokenProvider : IAuthTokenProvider, ITransientDependency
{
    private readonly IDistributedCache<string> _cache;
    private readonly IJsonSerializer _jsonSerializer;
    private readonly ILogger<AuthTokenProvider> _logger;
    private readonly DingTalkOptions _options;


    public AuthTokenProvider(IDistributedCache<string> cache, IJsonSerializer jsonSerializer,
        ILogger<AuthTokenProvider> logger, IOptions<DingTalkOptions> options)
    {
        _cache = cache;
        _jsonSerializer = jsonSerializer;
        _logger = logger;
        _options = options.Value;
    }

    public async Task<string> GetTokenAsync(string key = "Default")
    {
        // An empty Apps dictionary means no credentials are configured, so the call fails with a
        // user-facing warning before any request is made.
        if (!_options.Apps.Any())
        {
            throw new UserFriendlyException("get dingtalk config error", logLevel: LogLevel.Warning);
        }

        // An unknown key falls back to the first configured app; for example, asking for "Sales"
        // when only "Default" exists yields the Default credentials.
        var option = _options.Apps.TryGetValue(key, out var app)
            ? app
            : _options.Apps.FirstOrDefault().Value;

        // Because the key is built from the ClientId, two app keys that share one ClientId also
        // share a single cached token.
        var cacheKey = string.Format(DingTalkConsts.AuthTokenCacheKey, option.ClientId);
        var token = await _cache.GetAsync(cacheKey).ConfigureAwait(false);
        if (token.IsNullOrWhiteSpace())
        {
            var client =
                new AlibabaCloud.SDK.Dingtalkoauth2_1_0.Client(new Config
                {
                    Protocol = "https", // 协议
                    RegionId = "central" // 区域
                });
            var getAccessTokenRequest = new AlibabaCloud.SDK.Dingtalkoauth2_1_0.Models.GetAccessTokenRequest
            {
                AppKey = option.ClientId, //应用信息查看里面的AppKey
                AppSecret = option.ClientSecret //在应用信息查看里面的AppSecret
            };
            var response = await client.GetAccessTokenAsync(getAccessTokenRequest).ConfigureAwait(false);
            _logger.LogInformation($"[获取钉钉token][{option.ClientId}]" +
                                    (response == null ? "response is null" : $"expireIn={response.Body?.ExpireIn}"));
            if (response.Body?.ExpireIn > 0)
            {
                token = response.Body.AccessToken;
                // With ExpireIn = 7200, the entry lives 7200 - 60 = 7140 seconds, so the cached
                // token is dropped a minute before the lifetime the server reported.
                await _cache.SetAsync(cacheKey, token,
                    new DistributedCacheEntryOptions
                    {
                        //过期前60秒强制刷新
                        AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds((long)(response.Body.ExpireIn! - 60))
                    }).ConfigureAwait(false);
            }
        }

        return token!;
    }
}
