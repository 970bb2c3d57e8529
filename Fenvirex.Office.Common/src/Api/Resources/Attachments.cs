/*
 * Posts an email attachment to the "emailattachments" resource. The caller's object is wrapped
 * under an emailattachments key and serialised with fastJSON before InsertAsync is called.
 */
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Messages.Responses;
using fastJSON;
using System.Threading.Tasks;

namespace Fenvirex.Office.Common.Api.Resources
{
    public class Attachments : Resource
    {
        public Attachments(ApiClient api) : base(api, "emailattachments")
        {
        }

        public async Task<ApiResourceResponse<dynamic>> CreateAttachmentAsync(dynamic attachment)
        {
            string json = JSON.ToJSON(new { emailattachments = attachment });
            return await InsertAsync(json);
        }
    }
}
