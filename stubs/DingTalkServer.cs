// Stand-in for DingTalk's server, which can't be reached from here. It runs in-process: it knows
// the apps and the contacts directory loaded from a JSON file, issues access tokens that expire,
// and answers every request from the directory. No call goes to the network.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using AlibabaCloud.SDK.Dingtalkoauth2_1_0.Models;
using DingTalk.Api.Response;

namespace DingTalk.Api;

/// <summary>
/// Keeps the apps and the directory, which come from a JSON file or are set directly. Issued tokens
/// live 7200 seconds in a shared dictionary. List calls check the token first, then the department,
/// and report errcode 88 or 60003 in the response instead of throwing. Users are paged by cursor
/// and size, which default to 0 and 10.
/// </summary>
public class DingTalkDirectory
{
    // AppSecret by AppKey.
    public Dictionary<string, string> Apps { get; set; } = new();

    // The root department has DeptId 1.
    public List<OapiV2DepartmentListsubResponse.DeptBaseResponseDomain> Departments { get; set; } = new();

    public List<OapiV2UserListResponse.ListUserResponseDomain> Users { get; set; } = new();
}

public static class DingTalkServer
{
    private const long TokenLifetime = 7200;
    private static readonly ConcurrentDictionary<string, DateTimeOffset> TokenExpiries = new();

    public static DingTalkDirectory Directory { get; set; } = new();

    public static void LoadFile(string path) =>
        Directory = JsonSerializer.Deserialize<DingTalkDirectory>(File.ReadAllText(path),
            new JsonSerializerOptions(JsonSerializerDefaults.Web))!;

    public static GetAccessTokenResponse IssueToken(string? appKey, string? appSecret)
    {
        if (appKey == null || !Directory.Apps.TryGetValue(appKey, out var secret) || secret != appSecret)
        {
            throw new InvalidOperationException($"DingTalk refused the app {appKey}: unknown AppKey or wrong AppSecret");
        }

        var token = Guid.NewGuid().ToString("N");
        TokenExpiries[token] = DateTimeOffset.UtcNow.AddSeconds(TokenLifetime);
        return new GetAccessTokenResponse { Body = new() { AccessToken = token, ExpireIn = TokenLifetime } };
    }

    public static OapiV2DepartmentListsubResponse ListSubDepartments(string token, long? deptId)
    {
        var response = new OapiV2DepartmentListsubResponse();
        if (!Refuses(response, token, deptId))
        {
            response.Result = Directory.Departments.Where(d => d.ParentId == deptId).ToList();
        }

        return response;
    }

    public static OapiV2UserListResponse ListUsers(string token, long? deptId, long? cursor, long? size)
    {
        var response = new OapiV2UserListResponse();
        if (!Refuses(response, token, deptId))
        {
            var members = Directory.Users.Where(u => u.DeptIdList.Contains(deptId!.Value)).ToList();
            var next = (cursor ?? 0) + (size ?? 10);
            response.Result = new()
            {
                List = members.Skip((int)(cursor ?? 0)).Take((int)(size ?? 10)).ToList(),
                HasMore = next < members.Count,
                NextCursor = next
            };
        }

        return response;
    }

    private static bool Refuses(DingTalkResponse response, string token, long? deptId)
    {
        if (!TokenExpiries.TryGetValue(token ?? "", out var expiry) || expiry <= DateTimeOffset.UtcNow)
        {
            (response.Errcode, response.Errmsg) = (88, "invalid or expired access_token");
        }
        else if (Directory.Departments.All(d => d.DeptId != deptId))
        {
            (response.Errcode, response.Errmsg) = (60003, $"department {deptId} does not exist");
        }

        return response.Errcode != 0;
    }
}
