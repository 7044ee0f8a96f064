// Stand-in for DingTalk's DingTalk.Api client (not served here): requests are answered by the
// in-process DingTalk stand-in (DingTalkServer), chosen by the path of the client's URL.
using System;
using System.Collections.Generic;
using DingTalk.Api.Request;
using DingTalk.Api.Response;

namespace DingTalk.Api
{
    /// <summary>
    /// Client and request types answered by the in-process server instead of over HTTP: Execute
    /// picks the handler from the URL's path and the request type together, passes the session on
    /// as the access token, and throws NotSupportedException for any other pair.
    /// </summary>
    public interface IDingTalkClient
    {
        T Execute<T>(IDingTalkRequest<T> request, string session) where T : DingTalkResponse;
    }

    public interface IDingTalkRequest<T> where T : DingTalkResponse
    {
    }

    public class DefaultDingTalkClient : IDingTalkClient
    {
        private readonly string _serverUrl;

        public DefaultDingTalkClient(string serverUrl)
        {
            _serverUrl = serverUrl;
        }

        public T Execute<T>(IDingTalkRequest<T> request, string session) where T : DingTalkResponse
        {
            DingTalkResponse response = (new Uri(_serverUrl).AbsolutePath, request) switch
            {
                ("/topapi/v2/department/listsub", OapiV2DepartmentListsubRequest r) =>
                    DingTalkServer.ListSubDepartments(session, r.DeptId),
                ("/topapi/v2/user/list", OapiV2UserListRequest r) =>
                    DingTalkServer.ListUsers(session, r.DeptId, r.Cursor, r.Size),
                _ => throw new NotSupportedException(_serverUrl)
            };
            return (T)response;
        }
    }
}

namespace DingTalk.Api.Request
{
    public class OapiV2DepartmentListsubRequest : IDingTalkRequest<OapiV2DepartmentListsubResponse>
    {
        public long? DeptId { get; set; }
    }

    public class OapiV2UserListRequest : IDingTalkRequest<OapiV2UserListResponse>
    {
        public long? DeptId { get; set; }

        public long? Cursor { get; set; }

        public long? Size { get; set; }
    }
}

namespace DingTalk.Api.Response
{
    public class DingTalkResponse
    {
        public long Errcode { get; set; }

        public string? Errmsg { get; set; }
    }

    public class OapiV2DepartmentListsubResponse : DingTalkResponse
    {
        public List<DeptBaseResponseDomain>? Result { get; set; }

        public class DeptBaseResponseDomain
        {
            public long DeptId { get; set; }

            public long ParentId { get; set; }

            public string? Name { get; set; }
        }
    }

    public class OapiV2UserListResponse : DingTalkResponse
    {
        public PageResultDomain? Result { get; set; }

        public class PageResultDomain
        {
            public List<ListUserResponseDomain>? List { get; set; }

            public bool HasMore { get; set; }

            public long NextCursor { get; set; }
        }

        public class ListUserResponseDomain
        {
            public string? Userid { get; set; }

            public string? Name { get; set; }

            public List<long> DeptIdList { get; set; } = new();
        }
    }
}
