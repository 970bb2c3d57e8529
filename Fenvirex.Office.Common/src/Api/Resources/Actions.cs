/*
 * Searches the actions resource by free text and returns one page of matches with related records
 * included. Search escapes the term and passes it to GetActionListAsync, which builds the query
 * and sends it through the inherited Get.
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
    public class Actions : Resource
    {
        public Actions(ApiClient api)
            : base(api, "actions")
        {

        }

        public async Task<Tuple<string, ApiResourceResponse<dynamic>, int>> Search(string searchTerm, int searchId, System.Threading.CancellationToken cancellationToken)
        {
            ErrorHelper.LogMessage("FenvirexApi.SearchAction");

            // A single quote gets a backslash before it, so it's becomes it\'s;
            // Uri.EscapeDataString then percent-encodes the result for the URL.
            var escapedSearchTerm = searchTerm.Replace("'", "\\'");
            
            var response = await GetActionListAsync("search", Uri.EscapeDataString(escapedSearchTerm), cancellationToken);

            // The unescaped term and searchId come back with the response so a caller can pair
            // each result with the search that produced it.
            return new Tuple<string, ApiResourceResponse<dynamic>, int>(searchTerm, response, searchId);
        }

        private async Task<ApiResourceResponse<dynamic>> GetActionListAsync(string searchField, string searchTerm, System.Threading.CancellationToken cancellationToken)
        {
            var apiQuery = new Dictionary<string, string>();
            apiQuery.Add(searchField, searchTerm);
            // Sorts by status, then by modifiedTimestamp with the leading minus marking that field
            // descending.
            apiQuery.Add("sort", "status,-modifiedTimestamp");
            apiQuery.Add("pageSize", "20");
            apiQuery.Add("fields[actions]", "id,name,modifiedTimestamp,assignedTo,actionType,primaryParticipants");
            apiQuery.Add("fields[participants]", "id,displayName,firstName,middleName,lastName");
            apiQuery.Add("include", "assignedTo,actionType,primaryParticipants");
            return await Get(apiQuery);
        }
    }
}
