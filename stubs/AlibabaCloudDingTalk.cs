// Stand-in for the AlibabaCloud DingTalk SDK (not served here): its OAuth2 client asks the
// in-process DingTalk stand-in (DingTalkServer) for an app's access token.
using System.Threading.Tasks;
using AlibabaCloud.OpenApiClient.Models;
using AlibabaCloud.SDK.Dingtalkoauth2_1_0.Models;
using DingTalk.Api;

namespace AlibabaCloud.OpenApiClient.Models
{
    public class Config
    {
        public string? Protocol { get; set; }

        public string? RegionId { get; set; }
    }
}

namespace AlibabaCloud.SDK.Dingtalkoauth2_1_0.Models
{
    public class GetAccessTokenRequest
    {
        public string? AppKey { get; set; }

        public string? AppSecret { get; set; }
    }

    public class GetAccessTokenResponse
    {
        public GetAccessTokenResponseBody? Body { get; set; }
    }

    public class GetAccessTokenResponseBody
    {
        public string? AccessToken { get; set; }

        public long? ExpireIn { get; set; }
    }
}

namespace AlibabaCloud.SDK.Dingtalkoauth2_1_0
{
    public class Client
    {
        /// <summary>
        /// The config is ignored here, unlike the SDK client.
        /// </summary>
        public Client(Config config)
        {
        }

        /// <summary>
        /// Tokens come from the in-process DingTalkServer, not from an HTTP request to DingTalk as
        /// in the SDK.
        /// </summary>
        public Task<GetAccessTokenResponse> GetAccessTokenAsync(GetAccessTokenRequest request) =>
            Task.FromResult(DingTalkServer.IssueToken(request.AppKey, request.AppSecret));
    }
}
