/*
 * Creates and updates tasks on the "tasks" resource. Both methods wrap the caller's task object
 * under a tasks key and serialise it with fastJSON. Updates also pass the given id to UpdateAsync
 * as a one-element array.
 */
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Messages.Responses;
using fastJSON;
using System.Threading.Tasks;

namespace Fenvirex.Office.Common.Api.Resources
{
    public class Tasks : Resource
    {
        public Tasks(ApiClient api) : base(api, "tasks")
        {
        }
        
        public async Task<ApiResourceResponse<dynamic>> CreateTaskAsync(dynamic task)
        {
            string json = JSON.ToJSON(new { tasks = task });
            return await InsertAsync(json);
        }

        public async Task<ApiResourceResponse<dynamic>> UpdateTaskAsync(dynamic task, string id)
        {
            string json = JSON.ToJSON(new { tasks = task });
            return await UpdateAsync(new string[] { id }, json);
        }
    }
}
