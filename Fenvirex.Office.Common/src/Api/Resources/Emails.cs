/*
 * Creates emails and changes single fields of an existing email through the "emails" resource.
 * Each method wraps its payload under an emails key, serialises it with fastJSON and hands it to
 * the base InsertAsync or UpdateAsync.
 */
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Messages.Responses;
using fastJSON;
using System.Threading.Tasks;

namespace Fenvirex.Office.Common.Api.Resources
{
    public class Emails : Resource
    {
        public Emails(ApiClient api) : base(api, "emails")
        {
        }

        public async Task<ApiResourceResponse<dynamic>> CreateEmailAsync(dynamic email)
        {
            string json = JSON.ToJSON(new { emails = email });
            return await InsertAsync(json);
        }

        /// <summary>
        /// The body carries only id and uniqueMessageId, so only that field is sent as the change.
        /// The same id is also passed as the one-element target list.
        /// </summary>
        public async Task<ApiResourceResponse<dynamic>> UpdateUniqueId(string id, string uniqueMessageId)
        {
            string json = JSON.ToJSON(new
            {
                emails = new
                {
                    id,
                    uniqueMessageId
                }
            });
            return await UpdateAsync(new string[] { id }, json);
        }

        /// <summary>
        /// Same pattern as UpdateUniqueId, with externalReference as the only field sent besides
        /// id.
        /// </summary>
        public async Task<ApiResourceResponse<dynamic>> UpdateExternalReference(string id, string externalReference)
        {
            string json = JSON.ToJSON(new
            {
                emails = new
                {
                    id,
                    externalReference
                }
            });
            return await UpdateAsync(new string[] { id }, json);
        }
    }
}
