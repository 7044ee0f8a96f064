// The example host: an ABP console application on AbpDingTalkModule, run against the in-process
// DingTalk stand-in. Arguments, all optional: directory file, app key, starting department id.
using DingTalk.Api;
using IxvoLio.Abp.DingTalk;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;

DingTalkServer.LoadFile(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "directory.json"));
var app = args.Length > 1 ? args[1] : "Default";
var deptId = args.Length > 2 ? long.Parse(args[2]) : 1;

using var application = await AbpApplicationFactory.CreateAsync<AbpDingTalkModule>(options =>
    options.Configuration.BasePath = AppContext.BaseDirectory);
await application.InitializeAsync();

var token = await application.ServiceProvider.GetRequiredService<IAuthTokenProvider>().GetTokenAsync(app);
Console.WriteLine($"token: {token}");
await application.ServiceProvider.GetRequiredService<IContactsSync>().DoWorkAsync(app, deptId,
    dept => Console.WriteLine($"department {dept.DeptId} {dept.Name}"),
    user => Console.WriteLine($"  user {user.Userid} {user.Name}"));

await application.ShutdownAsync();
