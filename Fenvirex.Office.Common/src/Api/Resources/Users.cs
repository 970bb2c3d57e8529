/*
 * Reads the signed-in user through the users resource. GetCurrentUser calls the inherited Get with
 * the /current path and a query that includes related records.
 */
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Messages;
using Fenvirex.Api.Rest.Core.Messages.Responses;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fenvirex.Office.Common.Api.Resources
{
    public class Users : Resource
    {
        public Users(ApiClient api)
            : base(api, "users")
        {

        }

        public async Task<ApiResourceResponse<dynamic>> GetCurrentUser()
        {
            var requestQuery = new Dictionary<string, string>();
            // Pulls in the user's division, that division's participant and the user's own
            // participant in one request.
            requestQuery.Add("include", "division,division.participant,participant");
            requestQuery.Add("fields[participants]", "displayName");
            // Limits users to these fields and participants to displayName.
            requestQuery.Add("fields[users]", "orgKey,division,participant");

            return await Get(requestQuery, "/current");
        }
    }
}
