/*
 * Tests of the DingTalk module against the in-process server, whose directory the static
 * constructor fills once for the whole class. Each test starts its own ABP application from
 * in-memory settings that configure apps A and B, or no app. The tests cover token issuing and
 * per-app caching, the failure when no app is configured, the depth-first walk with user paging,
 * and the failure on an unknown department.
 */
using DingTalk.Api;
using IxvoLio.Abp.DingTalk;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Xunit;
using Dept = DingTalk.Api.Response.OapiV2DepartmentListsubResponse.DeptBaseResponseDomain;
using User = DingTalk.Api.Response.OapiV2UserListResponse.ListUserResponseDomain;

namespace IxvoLio.Abp.DingTalk.Tests;

public class DingTalkTests
{
    // Root 1 has 2 and 4; 2 has 3. Department 3 holds 45 users, more than two pages of 20.
    static DingTalkTests() => DingTalkServer.Directory = new DingTalkDirectory
    {
        Apps = { ["key-a"] = "secret-a", ["key-b"] = "secret-b" },
        Departments =
        {
            new Dept { DeptId = 1 }, new Dept { DeptId = 2, ParentId = 1 },
            new Dept { DeptId = 3, ParentId = 2 }, new Dept { DeptId = 4, ParentId = 1 }
        },
        Users = new[] { 1, 2, 4 }.Select(d => new User { Userid = $"boss{d}", DeptIdList = { d } })
            .Concat(Enumerable.Range(0, 45).Select(i => new User { Userid = $"u{i}", DeptIdList = { 3 } })).ToList()
    };

    /// <summary>
    /// Telemetry is switched off either way. With withApps false, no DingTalk:Apps section exists,
    /// so the module has no client id to use. ReplaceConfiguration makes the module read only these
    /// settings.
    /// </summary>
    private static async Task<IAbpApplicationWithInternalServiceProvider> StartAsync(bool withApps = true)
    {
        var settings = new Dictionary<string, string?> { ["Abp:Telemetry:IsEnabled"] = "false" };
        if (withApps)
        {
            settings["DingTalk:Apps:A:ClientId"] = "key-a";
            settings["DingTalk:Apps:A:ClientSecret"] = "secret-a";
            settings["DingTalk:Apps:B:ClientId"] = "key-b";
            settings["DingTalk:Apps:B:ClientSecret"] = "secret-b";
        }

        var application = await AbpApplicationFactory.CreateAsync<AbpDingTalkModule>(options =>
            options.Services.ReplaceConfiguration(new ConfigurationBuilder().AddInMemoryCollection(settings).Build()));
        await application.InitializeAsync();
        return application;
    }

    [Fact]
    public async Task Tokens_are_issued_and_cached_per_client_id()
    {
        using var application = await StartAsync();
        var provider = application.ServiceProvider.GetRequiredService<IAuthTokenProvider>();

        var tokenA = await provider.GetTokenAsync("A");
        // Errcode 0 shows the server accepted the token, so it was issued with the right key and
        // secret.
        Assert.Equal(0, DingTalkServer.ListSubDepartments(tokenA, 1).Errcode);
        // Same token again, so the second call was served from the cache rather than issued anew.
        Assert.Equal(tokenA, await provider.GetTokenAsync("A"));
        var tokenB = await provider.GetTokenAsync("B");
        Assert.NotEqual(tokenA, tokenB);
        Assert.Equal(0, DingTalkServer.ListSubDepartments(tokenB, 1).Errcode);
        // A name with no configuration gets app A's cached token back rather than an error.
        Assert.Equal(tokenA, await provider.GetTokenAsync("Misspelt"));
    }

    [Fact]
    public async Task No_configured_app_throws()
    {
        using var application = await StartAsync(withApps: false);
        // With no app configured, the call made without an app name fails with
        // UserFriendlyException.
        await Assert.ThrowsAsync<UserFriendlyException>(() =>
            application.ServiceProvider.GetRequiredService<IAuthTokenProvider>().GetTokenAsync());
    }

    [Fact]
    public async Task Sync_walks_departments_depth_first_and_pages_their_users()
    {
        using var application = await StartAsync();
        var depts = new List<long>();
        var users = new List<string?>();

        await application.ServiceProvider.GetRequiredService<IContactsSync>()
            .DoWorkAsync("A", 1, d => depts.Add(d.DeptId), u => users.Add(u.Userid));

        // Department 1 lists 2 and 4. Department 3, under 2, comes before 4, which shows the walk
        // is depth-first. The starting department itself isn't handed on.
        Assert.Equal(new long[] { 2, 3, 4 }, depts);
        // boss1 is absent because the starting department's users aren't handed on. The 45 users
        // of department 3 span three pages of at most 20 and arrive in directory order, between
        // boss2 and boss4.
        Assert.Equal(new[] { "boss2" }.Concat(Enumerable.Range(0, 45).Select(i => $"u{i}")).Append("boss4"), users);
    }

    [Fact]
    public async Task Sync_from_unknown_department_fails()
    {
        using var application = await StartAsync();
        var handed = 0;

        await Assert.ThrowsAsync<AbpException>(() => application.ServiceProvider.GetRequiredService<IContactsSync>()
            .DoWorkAsync("A", 99, _ => handed++, _ => handed++));

        // No callback ran, so the unknown department stops the walk before anything is handed on.
        Assert.Equal(0, handed);
    }
}
