/*
 * Exposes the "rates" REST resource through the base Resource class and adds no members.
 */
using Fenvirex.Api.Rest.Core;

namespace Fenvirex.Office.Common.Api.Resources
{
    public class Rates : Resource
    {
        public Rates(ApiClient api) : base(api, "rates")
        {
        }
    }
}
