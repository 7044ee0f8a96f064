/*
 * Contract for walking DingTalk departments from deptId and handing each department and user to
 * optional callbacks; under ABP's ITransientDependency convention, implementations are registered
 * automatically as transient services.
 */
using System;
using System.Threading.Tasks;
using DingTalk.Api.Response;
using Volo.Abp.DependencyInjection;

namespace IxvoLio.Abp.DingTalk;

/// <summary>
/// 通讯录同步
/// </summary>
public interface IContactsSync : ITransientDependency
{
    Task DoWorkAsync(string app = "Default", long deptId = 1,
        Action<OapiV2DepartmentListsubResponse.DeptBaseResponseDomain>? deptAction = null,
        Action<OapiV2UserListResponse.ListUserResponseDomain>? userAction = null);
}
