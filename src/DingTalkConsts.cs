/*
 * Holds the token cache key format, where {0} is filled with an app's ClientId.
 */
namespace IxvoLio.Abp.DingTalk;

public class DingTalkConsts
{
    public const string AuthTokenCacheKey = "DingTalk:Token:{0}";
}
