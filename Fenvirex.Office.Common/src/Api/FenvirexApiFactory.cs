/*
 * Builds a FenvirexApi from four pieces: a REST client configured with an application id, an API
 * key and a User-Agent header; a Resources object, created from that client unless the caller
 * passes one in; a Settings store; and the same userAgent. The Settings store is rooted in a
 * per-application folder under the user's roaming ApplicationData directory.
 */
using Fenvirex.Api.Rest.Windows.Desktop;
using Fenvirex.Office.Common.Api.Resources;
using System;
using System.Collections.Generic;

namespace Fenvirex.Office.Common.Api
{
    public class FenvirexApiFactory
    {
        public FenvirexApiFactory()
        {
        }

        public FenvirexApi BuildApiClient(string userAgent, Resources.Resources resources = null)
        {
            string applicationId = "<APPLICATION_ID>";

            string apiKey = "<API_KEY>";
            var headers = new Dictionary<string, string>
            {
                { "User-Agent", userAgent }
            };

            var apiClient = new ApiClientFactory().BuildApiClient(applicationId, apiKey, null, headers, null);

            // allow Resources to be injected for unit testing
            if (resources == null)
            {
                resources = new Resources.Resources(apiClient);
            }

            string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The trailing backslash is required because Settings joins file names to this path by
            // plain concatenation. Including applicationId keeps each application's settings in a
            // folder of its own.
            string folderPath = appDataFolder + "\\Fenvirex\\Api\\Rest\\" + applicationId + "\\";
            var settings = new Settings(folderPath);

            return new FenvirexApi(apiClient, resources, settings, userAgent);
        }
    }
}
