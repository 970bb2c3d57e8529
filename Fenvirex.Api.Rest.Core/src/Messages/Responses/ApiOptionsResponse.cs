/*
 * Wraps the raw body of an options call as Html, passing the HTTP response and any parsed errors
 * to the base.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace Fenvirex.Api.Rest.Core.Messages.Responses
{
    public class ApiOptionsResponse : ApiResponseBase
    {
        public string Html { get; set; }

        public ApiOptionsResponse(HttpResponseMessage response = null, string html = null, List<ApiError> errors = null) 
            : base(response, errors)
        {
            Html = html;
        }
    }
}
