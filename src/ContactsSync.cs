/*
 * Walks a DingTalk organisation tree depth-first from a starting department and passes each child
 * department and its users to callbacks supplied by the caller. DoWorkAsync hands off to
 * SyncDepartmentAsync, which lists a department's direct children. For each child, it first pages
 * through that child's users with SyncUserAsync and then recurses into the child. Both methods
 * fetch a token from IAuthTokenProvider for the same app key before every request, so cached
 * tokens are reused across the walk. Any non-zero Errcode stops the walk with an AbpException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DingTalk.Api;
using DingTalk.Api.Request;
using DingTalk.Api.Response;
using Microsoft.Extensions.Logging;
using Volo.Abp;


namespace IxvoLio.Abp.DingTalk;

/// <summary>
/// 钉钉通讯录同步
/// </summary>
public class ContactsSync : IContactsSync
{
    private readonly ILogger<ContactsSync> _logger;
    private readonly IAuthTokenProvider _tokenProvider;

    public ContactsSync(ILogger<ContactsSync> logger, IAuthTokenProvider tokenProvider)
    {
        _logger = logger;
        _tokenProvider = tokenProvider;
    }

    /// <param name="app">配置中Options:Apps的key</param>
    /// <param name="deptAction">部门所属</param>
    /// <param name="userAction">一定是处理部门用户</param>
    public Task DoWorkAsync(string app = "Default", long deptId = 1,
        Action<OapiV2DepartmentListsubResponse.DeptBaseResponseDomain> deptAction = null,
        Action<OapiV2UserListResponse.ListUserResponseDomain> userAction = null)
    {
        // Only the departments beneath deptId and their users are visited; users placed directly
        // in deptId itself are never listed, so deptId = 1 skips members of the root department.
        return SyncDepartmentAsync(app, deptId, deptAction, userAction); //前面先同步部门，同步完部门后再同步用户
    }

    #region InternalMethods
    /// <summary>
    /// 同步部门，以递归形式
    /// </summary>
    private async Task SyncDepartmentAsync(
        string app = "Default", 
        long deptId = 1,
        Action<OapiV2DepartmentListsubResponse.DeptBaseResponseDomain>? deptAction = null,
        Action<OapiV2UserListResponse.ListUserResponseDomain>? userAction = null)
    {
        var accessToken = await _tokenProvider.GetTokenAsync(app).ConfigureAwait(false);
        var client = new DefaultDingTalkClient("https://oapi.dingtalk.com/topapi/v2/department/listsub");
        var req = new OapiV2DepartmentListsubRequest
        {
            DeptId = deptId // 部门ID，根部门ID为1
        };
        var rsp = client.Execute(req, accessToken);
        if (rsp.Errcode == 0)
        {
            if (rsp.Result != null)
            {
                foreach (var dept in rsp.Result)
                {
                    if (deptAction != null)
                    {
                        // Each callback is awaited before the loop moves on, so callbacks run one
                        // at a time in tree order even though each one runs on the thread pool.
                        await Task.Run(() => deptAction(dept)).ConfigureAwait(false);
                    }

                    //同步部门下的用户
                    await SyncUserAsync(app, dept.DeptId, 0, userAction: userAction).ConfigureAwait(false);

                    //递归获得部门ID的所有子集
                    await SyncDepartmentAsync(app, dept.DeptId, deptAction, userAction).ConfigureAwait(false);
                }
            }
        }
        else
        {
            // A failed call is logged and ends the walk with an exception, so an incomplete sync
            // is not reported as success.
            _logger.LogInformation($"同步钉钉部门错误，Errcode={rsp.Errcode},Errmsg={rsp.Errmsg}");
            throw new AbpException($"同步钉钉部门错误，Errcode={rsp.Errcode},Errmsg={rsp.Errmsg}");
        }
    }


    /// <summary>
    /// 分页获取给定部门下的用户，每次获取20条
    /// </summary>
    private async Task SyncUserAsync(string app = "Default", long deptId = 1, long cursor = 0, long size = 20,Action<OapiV2UserListResponse.ListUserResponseDomain>? userAction = null)
    {
        // A token is requested for every page, and after the first fetch it is normally served
        // from the provider's cache rather than from the OAuth endpoint.
        var accessToken = await _tokenProvider.GetTokenAsync(app).ConfigureAwait(false);
        IDingTalkClient client = new DefaultDingTalkClient("https://oapi.dingtalk.com/topapi/v2/user/list");
        // A cursor of 0 requests the first page, and each later page passes the NextCursor
        // returned by the previous response.
        OapiV2UserListRequest req = new OapiV2UserListRequest
        {
            DeptId = deptId,
            Cursor = cursor,
            Size = size
        };
         var rsp = client.Execute(req, accessToken); // 执行请求
        if (rsp.Errcode == 0)
        {
            if (rsp.Result != null)
            {
                if (rsp.Result.List != null)
                {
                    foreach (var user in rsp.Result.List)
                    {
                        if (userAction != null)
                        {
                            await Task.Run(() => userAction(user)).ConfigureAwait(false);
                        }
                    }
                }

                // Paging continues through recursion with one call per page; for example, 45 users
                // at size 20 take three calls, starting with cursor 0 and then using two returned
                // NextCursor values.
                if (rsp.Result.HasMore)
                {
                    await SyncUserAsync(app, deptId, rsp.Result.NextCursor, size,userAction).ConfigureAwait(false);
                }
            }
        }
        else
        {
            // A failed page is logged and ends the walk with an exception; users already handled
            // stay processed.
            _logger.LogInformation($"同步钉钉用户错误，Errcode={rsp.Errcode},Errmsg={rsp.Errmsg}");
            throw new AbpException($"同步钉钉用户错误，Errcode={rsp.Errcode},Errmsg={rsp.Errmsg}");
        }
    }
    #endregion
}
