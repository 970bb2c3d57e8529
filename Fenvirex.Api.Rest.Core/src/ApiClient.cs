/*
 * Signs in to the service's REST API and sends every resource request with a bearer token,
 * renewing that token when it has expired. Authorize gets a code from the IOobAuthHandler,
 * exchanges it in RequestToken and keeps the result in the ITokenStore. The store is the only
 * state shared with other code. Every public call goes through Send, which calls CurrentToken and
 * then builds the URL from that token's endpoint. Get, Insert, Update and Delete hand the reply to
 * ApiResponseFactory; GetFile returns it raw. Authorize must succeed before any request can be
 * sent, because until then Send finds no token and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Fenvirex.Api.Rest.Core.Helpers;
using Fenvirex.Api.Rest.Core.Interfaces;
using Fenvirex.Api.Rest.Core.Messages.Responses;

namespace Fenvirex.Api.Rest.Core
{
    /// <summary>
    /// Raised by Authorize and ResetAuthorization, with this client as the sender.
    /// </summary>
    public delegate void AuthorizationChangedEventHandler(object sender);

    /// <summary>
    /// Client of the service's REST API: OAuth sign-in through an IOobAuthHandler, the token kept in
    /// an ITokenStore and renewed when it expires, and the resource calls.
    /// </summary>
    public class ApiClient
    {
        /// <summary>
        /// Names the environment setting that points sign-in at another host than the service's own.
        /// </summary>
        public const string OAuthUrlSetting = "FENVIREX_OAUTH_URL";
        private const string DefaultOAuthUrl = "https://api.fenvirex.com/oauth";

        /// <summary>
        /// One HttpClient is shared by every ApiClient instance. Default headers are therefore
        /// added to each request rather than to this client, so instances with different headers
        /// don't mix.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();

        private readonly string clientId;
        private readonly string clientSecret;
        private readonly ITokenStore tokenStore;
        private readonly IOobAuthHandler authHandler;
        private readonly string redirectUri;
        private readonly Dictionary<string, string> defaultRequestHeaders;
        private readonly string[] scope;
        private readonly ILogger logger;
        private readonly ApiResponseFactory responseFactory;
        /// <summary>
        /// Keeps renewals in this process to one at a time; the store's CreateLock is what keeps
        /// other processes sharing the token out.
        /// </summary>
        private readonly AsyncLock refreshLock = new AsyncLock();

        /// <summary>
        /// Raised after sign-in and reset, once Authorized has its new value.
        /// </summary>
        public event AuthorizationChangedEventHandler AuthorizationChanged;

        public ApiClient(string clientId, string clientSecret, ITokenStore tokenStore, IOobAuthHandler authHandler,
            string redirectUri, Dictionary<string, string> defaultRequestHeaders = null, string[] scope = null,
            ILogger logger = null)
        {
            this.clientId = clientId;
            this.clientSecret = clientSecret;
            this.tokenStore = tokenStore;
            this.authHandler = authHandler;
            this.redirectUri = redirectUri;
            // A null argument becomes an empty dictionary, so Send and RequestToken can enumerate
            // it without a check.
            this.defaultRequestHeaders = defaultRequestHeaders ?? new Dictionary<string, string>();
            this.scope = scope;
            this.logger = logger;
            responseFactory = new ApiResponseFactory(this, logger);
        }

        public bool Authorized
        {
            get
            {
                var token = tokenStore.Token;
                // Expiry is not checked here. An expired token still counts as authorized, because
                // the next Send renews it.
                return token != null && token.Valid && !string.IsNullOrEmpty(token.AccessToken);
            }
        }

        private static string OAuthUrl
        {
            // The variable is read again on every access, so a change applies to the next request.
            // The trailing slash is trimmed so that "/authorize" and "/token" join with a single
            // slash: "host/oauth/" becomes "host/oauth/token".
            get { return (Environment.GetEnvironmentVariable(OAuthUrlSetting) ?? DefaultOAuthUrl).TrimEnd('/'); }
        }

        /// <summary>
        /// Opens the sign-in page, exchanges the code it returns for a token and keeps the token.
        /// </summary>
        public async Task<bool> Authorize()
        {
            // The authorization-code flow; client id and redirect URI are escaped because they go
            // into the query.
            var url = OAuthUrl + "/authorize?response_type=code&client_id=" + Uri.EscapeDataString(clientId) +
                      "&redirect_uri=" + Uri.EscapeDataString(redirectUri);
            if (scope != null && scope.Any())
            {
                // Scopes are joined with spaces and then escaped, so ["read","write"] becomes
                // "read%20write".
                url += "&scope=" + Uri.EscapeDataString(string.Join(" ", scope));
            }

            var code = await authHandler.GetAuthCode(url);
            // A null or empty code ends sign-in with false and leaves the stored token and
            // Authorized unchanged.
            if (string.IsNullOrEmpty(code))
            {
                Log("ApiClient.Authorize: no code returned");
                return false;
            }

            // OAuth requires the code exchange to send the same redirect_uri that was used in the
            // authorize URL.
            var token = await RequestToken(new Dictionary<string, string>
            {
                { "grant_type", "authorization_code" },
                { "code", code },
                { "redirect_uri", redirectUri }
            });
            if (token == null)
            {
                return false;
            }

            // The token is stored before the event is raised, so handlers that read Authorized see
            // the new value.
            tokenStore.Token = token;
            AuthorizationChanged?.Invoke(this);
            return true;
        }

        public void CancelAuthorize()
        {
            authHandler.Cancel();
        }

        public Task ResetAuthorization()
        {
            // Only the local token is dropped and nothing is sent to the server. After this, Send
            // returns null until Authorize succeeds again.
            tokenStore.Token = null;
            AuthorizationChanged?.Invoke(this);
            return Task.FromResult(0);
        }

        public string ApiEndpoint()
        {
            // The endpoint comes from the token response, so this is null before sign-in.
            return tokenStore.Token?.Endpoint;
        }

        public async Task<ApiResourceResponse<dynamic>> Get(string resource, Dictionary<string, string> parameters = null,
            string[] ids = null, string extendedPath = "")
        {
            // The URL is built from a delegate because the endpoint belongs to the token that Send
            // chooses, which may be one it has just renewed.
            var reply = await Send(HttpMethod.Get, token => BuildUrl(token, resource, ids, extendedPath, parameters));
            return await responseFactory.BuildResourceResponse<dynamic>(reply, resource);
        }

        public async Task<ApiResourceResponse<T>> GetByUrl<T>(string url, string resourceName)
        {
            // The URL is used exactly as given, for example a paging link taken from an earlier
            // reply.
            var reply = await Send(HttpMethod.Get, token => url);
            return await responseFactory.BuildResourceResponse<T>(reply, resourceName);
        }

        public async Task<ApiResourceResponse<dynamic>> Insert(string resource, List<dynamic> resources,
            Dictionary<string, string> parameters = null)
        {
            // Wraps the list under the resource name, giving {"documents":[...]} for the resource
            // "documents".
            var json = fastJSON.JSON.ToJSON(new Dictionary<string, object> { { resource, resources } });
            return await Insert(resource, json, parameters);
        }

        public async Task<ApiResourceResponse<dynamic>> Insert(string resource, string json,
            Dictionary<string, string> parameters = null)
        {
            var reply = await Send(HttpMethod.Post, token => BuildUrl(token, resource, null, "", parameters), () => JsonContent(json));
            return await responseFactory.BuildResourceResponse<dynamic>(reply, resource);
        }

        /// <summary>
        /// Sends one part of a file; parts after the first name the file by the identifier of the first.
        /// </summary>
        public async Task<ApiResourceResponse<T>> InsertFile<T>(string resource, byte[] body, string contentTypeHeader,
            string identifier, Dictionary<string, string> query)
        {
            // The query is copied so that adding the identifier leaves the caller's dictionary
            // unchanged. The first part passes a null identifier, so no identifier parameter is
            // sent with it.
            var parameters = new Dictionary<string, string>(query ?? new Dictionary<string, string>());
            if (identifier != null)
            {
                parameters["identifier"] = identifier;
            }
            // The content is created inside Send after the token check, so no content is built
            // when there is no token. The Content-Type is added without validation, so the
            // caller's value is sent exactly as given.
            var reply = await Send(HttpMethod.Post, token => BuildUrl(token, resource, null, "", parameters), () =>
            {
                var content = new ByteArrayContent(body);
                content.Headers.TryAddWithoutValidation("Content-Type", contentTypeHeader);
                return content;
            });
            return await responseFactory.BuildResourceResponse<T>(reply, resource);
        }

        public async Task<ApiResourceResponse<dynamic>> Update(string resource, string[] ids, string json,
            Dictionary<string, string> parameters = null)
        {
            var reply = await Send(HttpMethod.Put, token => BuildUrl(token, resource, ids, "", parameters), () => JsonContent(json));
            return await responseFactory.BuildResourceResponse<dynamic>(reply, resource);
        }

        public async Task<ApiDeleteResponse> Delete(string resource, string[] ids)
        {
            var reply = await Send(HttpMethod.Delete, token => BuildUrl(token, resource, ids, "", null));
            return await responseFactory.BuildDeleteResponse(reply);
        }

        /// <summary>
        /// The raw reply, so the caller can read a file sent in parts (206 and its part headers).
        /// </summary>
        public Task<HttpResponseMessage> GetFile(string resource, string id)
        {
            // Passes null parameters, so the URL is just "resource/id".
            return GetFile(resource, id, null);
        }

        public Task<HttpResponseMessage> GetFile(string resource, string id, Dictionary<string, string> parameters)
        {
            return Send(HttpMethod.Get, token => BuildUrl(token, resource, new[] { id }, "", parameters));
        }

        private static HttpContent JsonContent(string json)
        {
            // A null body is sent as an empty JSON string content.
            return new StringContent(json ?? "", Encoding.UTF8, "application/json");
        }

        private static string BuildUrl(ApiToken token, string resource, string[] ids, string extendedPath,
            Dictionary<string, string> parameters)
        {
            // Example: endpoint "base/", resource "documents", ids ["1","2"], extendedPath "/file"
            // and parameters {a=1} give "base/documents/1,2/file?a=1".
            var url = token.Endpoint.TrimEnd('/') + "/" + resource;
            if (ids != null && ids.Any())
            {
                url += "/" + string.Join(",", ids);
            }
            url += extendedPath;
            if (parameters != null && parameters.Any())
            {
                // Values come escaped by the callers where they need it.
                url += "?" + string.Join("&", parameters.Select(p => p.Key + "=" + p.Value));
            }
            return url;
        }

        /// <summary>
        /// Sends a request with the access token and the default headers; null when there is no token.
        /// </summary>
        private async Task<HttpResponseMessage> Send(HttpMethod method, Func<ApiToken, string> url,
            Func<HttpContent> content = null)
        {
            // May renew the token before the request is built.
            var token = await CurrentToken();
            // With no token or no endpoint, the null reply is passed on; the resource methods hand
            // that null to the response factory.
            if (token == null || string.IsNullOrEmpty(token.Endpoint))
            {
                Log("ApiClient: not authorized");
                return null;
            }

            var request = new HttpRequestMessage(method, url(token));
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            foreach (var header in defaultRequestHeaders)
            {
                // A default header that cannot go on request headers is skipped silently rather
                // than throwing.
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            if (content != null)
            {
                request.Content = content();
            }

            try
            {
                // Only transport exceptions become null. Error statuses are returned as they are,
                // for the response factory to read.
                return await http.SendAsync(request);
            }
            catch (Exception ex)
            {
                logger?.LogException("ApiClient: " + method + " " + request.RequestUri + " failed", ex);
                return null;
            }
        }

        /// <summary>
        /// The stored token, renewed first when it has expired. The renewal runs under the store's
        /// lock, and the token is read again once the lock is held, since another process sharing the
        /// store may have renewed it meanwhile.
        /// </summary>
        private async Task<ApiToken> CurrentToken()
        {
            // Fast path: a missing or unexpired token is returned without taking either lock.
            var token = tokenStore.Token;
            if (token == null || !token.Expired())
            {
                return token;
            }

            // The in-process lock is taken first, then the store's lock.
            using (await refreshLock.LockAsync())
            {
                var waitUntil = DateTime.Now.AddSeconds(65);
                // Polls the store's lock every 200 ms for up to 65 seconds. After that it carries
                // on whatever CreateLock returned.
                while (!tokenStore.CreateLock() && DateTime.Now < waitUntil)
                {
                    await Task.Delay(200);
                }
                try
                {
                    // Read again under the lock, because another holder of the store may have
                    // renewed the token while this one waited.
                    token = tokenStore.Token;
                    if (token == null || !token.Expired())
                    {
                        return token;
                    }

                    var renewed = await RequestToken(new Dictionary<string, string>
                    {
                        { "grant_type", "refresh_token" },
                        { "refresh_token", token.RefreshToken }
                    });
                    if (renewed == null)
                    {
                        // If renewal fails, the expired token is returned and the request goes out
                        // with it.
                        return token;
                    }
                    tokenStore.Token = renewed;
                    return renewed;
                }
                finally
                {
                    // Released in finally, so an exception during renewal doesn't leave the store
                    // locked.
                    tokenStore.ReleaseLock();
                }
            }
        }

        private async Task<ApiToken> RequestToken(Dictionary<string, string> grant)
        {
            // The client credentials are added to the caller's grant dictionary itself.
            grant["client_id"] = clientId;
            grant["client_secret"] = clientSecret;
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, OAuthUrl + "/token")
                {
                    Content = new FormUrlEncodedContent(grant)
                };
                foreach (var header in defaultRequestHeaders)
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                var reply = await http.SendAsync(request);
                var data = await reply.Content.ReadAsStringAsync();
                // On an error status, the status code and the body are logged and no token is
                // returned.
                if (!reply.IsSuccessStatusCode)
                {
                    Log("ApiClient: token request failed " + (int)reply.StatusCode + " " + data);
                    return null;
                }

                // If access_token is missing, the indexer throws KeyNotFoundException and the
                // catch below returns null. A reply that is not a JSON object fails the cast the
                // same way.
                var values = (Dictionary<string, object>)fastJSON.JSON.Parse(data);
                object value;
                // Issued is the local time at receipt. Expiry is 0 when expires_in is absent.
                // Without an endpoint field, Send refuses every request.
                return new ApiToken
                {
                    AccessToken = values["access_token"] as string,
                    RefreshToken = values.TryGetValue("refresh_token", out value) ? value as string : null,
                    Expiry = values.TryGetValue("expires_in", out value) ? Convert.ToInt32(value) : 0,
                    Type = values.TryGetValue("token_type", out value) ? value as string : null,
                    Endpoint = values.TryGetValue("endpoint", out value) ? value as string : null,
                    Issued = DateTime.Now,
                    Valid = true
                };
            }
            catch (Exception ex)
            {
                logger?.LogException("ApiClient: token request failed", ex);
                return null;
            }
        }

        private void Log(string message)
        {
            logger?.LogMessage(message);
        }
    }
}
