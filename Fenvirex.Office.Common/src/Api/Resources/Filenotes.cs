/*
 * Adds a file note to an action through the "filenotes" resource. The note text sits at the top
 * level and the action id sits under relationships.action. The one-item list always takes the
 * Count == 1 branch, so a single object is serialised.
 */
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Messages.Responses;
using fastJSON;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenvirex.Office.Common.Api.Resources
{
    public class Filenotes : Resource
    {
        public Filenotes(ApiClient api) : base(api, "filenotes")
        {
        }

        public async Task<ApiResourceResponse<dynamic>> CreateFilenoteAsync(string text, string actionId)
        {
            var notes = new List<dynamic>
            {
                new { text, relationships = new { action = actionId } }
            };

            // If only one associate then sending a list will cause an error
            string json;
            if (notes.Count == 1)
            {
                json = JSON.ToJSON(new { filenotes = Enumerable.Single(notes) });
            }
            else
            {
                json = JSON.ToJSON(new { filenotes = notes });
            }

            return await InsertAsync(json);
        }
    }
}
