/*
 * Exposes the "participants" REST resource through the base Resource class and adds no members.
 */
using Fenvirex.Api.Rest.Core;

namespace Fenvirex.Office.Common.Api.Resources
{
    public class Participants : Resource
    {
        public Participants(ApiClient api) : base(api, "participants")
        {
        }
    }
}
