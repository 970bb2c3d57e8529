/*
 * Wraps the raw body of a delete call; when an HTTP response is given, Success follows its status
 * code, so any 2xx reply counts as success.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace Fenvirex.Api.Rest.Core.Messages.Responses
{
    public class ApiDeleteResponse : ApiResponseBase
    {
        public string Json { get; set; }

        public ApiDeleteResponse(HttpResponseMessage response = null, string json = null, List<ApiError> errors = null) : base(response, errors)
        {
            Json = json;
            if (response != null)
            {
                Success = response.IsSuccessStatusCode;
            }
        }
    }
}
