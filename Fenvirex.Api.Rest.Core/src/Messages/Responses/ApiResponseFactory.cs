/*
 * Turns an HttpResponseMessage into typed response objects for resource, options and delete calls.
 * Each builder returns a bare response for a null message; otherwise it reads the body once and,
 * on a success status, wraps it without looking for errors. On a failure status it parses the body
 * as API errors and logs them through the optional logger. The resource builder also falls back to
 * OAuth-style errors and then to logging the raw body. Parse failures are logged and caught rather
 * than thrown, so a response object is still returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Fenvirex.Api.Rest.Core.Interfaces;
using fastJSON;

namespace Fenvirex.Api.Rest.Core.Messages.Responses
{
    public class ApiResponseFactory
    {
        private readonly ApiClient client;
        private readonly ILogger logger;

        public ApiResponseFactory(ApiClient client, ILogger logger = null)
        {
            this.client = client;
            this.logger = logger;
        }

        /// <summary>
        /// The shared client and the resource path go into every ApiResourceResponse built here,
        /// and the path is also logged on failure.
        /// </summary>
        public async Task<ApiResourceResponse<T>> BuildResourceResponse<T>(HttpResponseMessage httpResponse, string resource)
        {
            // With no HTTP message, nothing is read and the response carries only the client and
            // resource.
            if(httpResponse == null)
            {
                return new ApiResourceResponse<T>(client, resource);
            }

            string data = await httpResponse.Content.ReadAsStringAsync();
            if (httpResponse.IsSuccessStatusCode)
            {
                return new ApiResourceResponse<T>(client, resource, httpResponse, data);
            }

            List<ApiError> apiErrors = ParseErrors(data);
            var response = new ApiResourceResponse<T>(client, resource, httpResponse, data, apiErrors);
            // The status is logged as number and name, for example "404 NotFound".
            Log(((int)httpResponse.StatusCode) + " " + httpResponse.StatusCode);
            Log(httpResponse.ReasonPhrase);
            Log(resource);
            string errorsString = response.ErrorsToString();
            if (!string.IsNullOrEmpty(errorsString))
            {
                Log(errorsString);
            }
            else
            {
                // Reached only when no ApiError text was produced; the body is retried as OAuth
                // errors, and if none are found the raw data is logged instead.
                List<OAuthError> oauthErrors = ParseOauthErrors(data);
                if (oauthErrors.Any())
                {
                    foreach (OAuthError oAuthError in oauthErrors)
                    {
                        Log(oAuthError.ToString());
                    }
                }
                else
                {
                    Log("Unable to parse error data");
                    Log(@"Data: " + data);
                }
            }
            return response;
        }

        public async Task<ApiOptionsResponse> BuildOptionsResponse(HttpResponseMessage httpResponse)
        {
            if (httpResponse == null)
            {
                return new ApiOptionsResponse();
            }

            string data = await httpResponse.Content.ReadAsStringAsync();
            if (httpResponse.IsSuccessStatusCode)
            {
                return new ApiOptionsResponse(httpResponse, data);
            }

            var errors = ParseErrors(data);
            var response = new ApiOptionsResponse(httpResponse, data, errors);
            // Unlike the resource builder, this logs only the ApiError text, with no OAuth
            // fallback and no status or raw-data logging.
            Log(response.ErrorsToString());
            return response;
        }

        public async Task<ApiDeleteResponse> BuildDeleteResponse(HttpResponseMessage httpResponse)
        {
            if (httpResponse == null)
            {
                return new ApiDeleteResponse();
            }

            string data = await httpResponse.Content.ReadAsStringAsync();
            if (httpResponse.IsSuccessStatusCode)
            {
                return new ApiDeleteResponse(httpResponse, data);
            }

            var errors = ParseErrors(data);
            var response = new ApiDeleteResponse(httpResponse, data, errors);
            Log(response.ErrorsToString());
            return response;
        }

        /// <summary>
        /// Tries the body as a JSON array of errors first. Only if that parse returns an empty list
        /// does it try a single error object, which is kept only when at least one field is set. If
        /// the array parse throws, the catch returns the original empty list and the single-object
        /// parse is never tried.
        /// </summary>
        private List<ApiError> ParseErrors(string data)
        {
            Log("ApiResponseFactory.ParseErrors");
            var errors = new List<ApiError>();
            if (!string.IsNullOrEmpty(data))
            {
                try
                {                                        
                    errors = JSON.ToObject<List<ApiError>>(data);
                    if(!errors.Any())
                    {
                        var error = JSON.ToObject<ApiError>(data);
                        if(error != null && !error.IsEmpty())
                        {
                            errors.Add(error);
                        }
                    }                                       
                }
                catch (Exception ex)
                {
                    // A malformed body is logged rather than thrown, so the caller still gets a
                    // response object.
                    Log("Error parsing response errors", ex);
                    Log("Data: " + data);
                }
            }
            return errors;
        }

        /// <summary>
        /// Uses the same array-then-single-object parse as ParseErrors, for OAuth-style errors; it
        /// is called only from BuildResourceResponse.
        /// </summary>
        private List<OAuthError> ParseOauthErrors(string data)
        {
            Log("ApiResponseFactory.ParseOauthErrors");
            var errors = new List<OAuthError>();
            if (!string.IsNullOrEmpty(data))
            {
                try
                {
                    errors = JSON.ToObject<List<OAuthError>>(data);
                    if (!errors.Any())
                    {
                        var error = JSON.ToObject<OAuthError>(data);
                        if (error != null && !error.IsEmpty())
                        {
                            errors.Add(error);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log("Error parsing response errors", ex);
                    Log("Data: " + data);
                }
            }
            return errors;
        }

        /// <summary>
        /// With no logger every call is a no-op; when an exception is given, it goes to
        /// LogException instead of LogMessage.
        /// </summary>
        private void Log(string message, Exception ex = null)
        {
            if (logger == null)
            {
                return;
            }

            if (ex != null)
            {
                logger.LogException(message, ex);
                return;
            }

            logger.LogMessage(message);
        }
    }
}
