/*
 * Reads application settings from the "settings" resource. GetAppSettings calls the base Get with
 * null and an empty string, then returns the response's resource list, or null when the response
 * reports failure.
 */
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Messages.Responses;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fenvirex.Office.Common.Api.Resources
{
    public class Settings : Resource
    {
        public Settings(ApiClient api) : base(api, "settings")
        {
        }

        public async Task<List<dynamic>> GetAppSettings()
        {
            var response = await Get(null, "");
            if (response.Success)
            {
                return response.Resources;
            }
            return null;
        }
    }
}
