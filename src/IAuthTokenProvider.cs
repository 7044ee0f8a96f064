/*
 * Contract for obtaining a DingTalk access token by configured app key.
 */
using System.Threading.Tasks;

namespace IxvoLio.Abp.DingTalk;

public interface IAuthTokenProvider
{
    Task<string> GetTokenAsync(string key = "Default");
}
