/*
 * Links an email to an action by posting to the "emailassociations" resource. Both ids go under
 * attributes in a one-item list. Because the list always has one entry, the unwrapped object is
 * what gets sent, giving the shape emailassociations → attributes → emailId, actionId. The result
 * of InsertAsync is returned unchanged.
 */
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Messages.Responses;
using fastJSON;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenvirex.Office.Common.Api.Resources
{
    public class EmailAssociations : Resource
    {
        public EmailAssociations(ApiClient api) : base(api, "emailassociations")
        {
        }

        public async Task<ApiResourceResponse<dynamic>> CreateEmailAssociationAsync(string emailId, string actionId)
        {
            var associates = new List<dynamic>
            {
                new
                {
                    attributes = new { emailId, actionId }
                }
            };

            // If only one associate then sending a list will cause an error
            string json;
            if (associates.Count == 1)
            {
                json = JSON.ToJSON(new { emailassociations = Enumerable.Single(associates) });
            }
            else
            {
                json = JSON.ToJSON(new { emailassociations = associates });
            }

            return await InsertAsync(json);
        }
    }
}
