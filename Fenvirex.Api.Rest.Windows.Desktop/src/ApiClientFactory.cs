/*
 * Builds a ready ApiClient for a Windows desktop app. It wires in a file-based token store kept
 * per client id, a local-browser authorization handler and a Trace logger.
 */
using Fenvirex.Api.Rest.Core;
using System;
using System.Collections.Generic;

namespace Fenvirex.Api.Rest.Windows.Desktop
{
    public class ApiClientFactory
    {
        public ApiClientFactory()
        {
        }

        public ApiClient BuildApiClient(string clientId, string clientSecret, string[] scope = null,
            Dictionary<string, string> defaultRequestHeaders = null, string tokenFolder = null)
        {
            // Each client id gets its own folder under the roaming application data folder, so
            // client id abc stores its token at ...\Fenvirex\Api\Rest\abc\token.json.
            var tokenstoreFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                   "\\Fenvirex\\Api\\Rest\\" + clientId + "\\";
            var tokenstoreFile = Default.KeyFileName;

            var tokenStore = new TokenStore(tokenstoreFolder, tokenstoreFile);
            var authHandler = new OobAuthHandler();
            var logger = new TraceLogger();

            // Must match the prefix OobAuthHandler listens on, or the browser redirect never
            // reaches it.
            var redirectUri = "http://localhost:62420/fenvirexApiToken";
            return new ApiClient(clientId, clientSecret, tokenStore, authHandler, redirectUri,
                defaultRequestHeaders, scope, logger);
        }
    }
}
