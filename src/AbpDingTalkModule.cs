/*
 * Registers the module with ABP, which pulls in ABP caching, and binds the "DingTalk"
 * configuration section onto DingTalkOptions so the token provider can read app credentials.
 */
using Volo.Abp.Caching;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Json;
using Volo.Abp.Modularity;

namespace IxvoLio.Abp.DingTalk;

[DependsOn(typeof(AbpCachingModule))]
public class AbpDingTalkModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var section = context.Services.GetConfiguration().GetSection("DingTalk");
        Configure<DingTalkOptions>(section);
    }
}
