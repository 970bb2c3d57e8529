/*
 * Links an action to a participant of a given type by posting to the "actionparticipants"
 * resource. The three ids go under an attributes object inside a one-item list. Because that list
 * always holds exactly one entry, the Count branch always unwraps it, so the JSON carries a single
 * object under the actionparticipants key rather than an array.
 */
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Messages.Responses;
using fastJSON;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenvirex.Office.Common.Api.Resources
{
    public class ActionParticipants : Resource
    {
        public ActionParticipants(ApiClient api) : base(api, "actionparticipants")
        {
        }

        public async Task<ApiResourceResponse<dynamic>> CreateActionParticipantAsync(
            string actionId, string participantId, string participantTypeId)
        {
            var associations = new List<dynamic>
            {
                new
                {
                    attributes = new { actionId, participantId, participantTypeId }
                }
            };

            // If only one associate then sending a list will cause an error
            string json;
            if (associations.Count == 1)
            {
                json = JSON.ToJSON(new { actionparticipants = Enumerable.Single(associations) });
            }
            else
            {
                json = JSON.ToJSON(new { actionparticipants = associations });
            }

            return await InsertAsync(json);
        }
    }
}
