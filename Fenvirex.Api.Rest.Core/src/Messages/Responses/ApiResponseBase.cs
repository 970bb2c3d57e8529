/*
 * Success flag and error list shared by API responses; ErrorsToString flattens the errors for
 * display.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Fenvirex.Api.Rest.Core.Messages.Responses
{
    public class ApiResponseBase
    {
        public bool Success { get; set; }
        public List<ApiError> Errors { get; set; }

        public ApiResponseBase(HttpResponseMessage response = null, List<ApiError> errors = null)
        {
            Errors = errors;
        }

        /// <summary>
        /// One line an error; empty when there are none.
        /// </summary>
        public string ErrorsToString()
        {
            // Example: two errors give "first\nsecond"; a null list gives an empty string.
            return Errors == null ? "" : string.Join("\n", Errors.Select(e => e.ToString()));
        }
    }
}
