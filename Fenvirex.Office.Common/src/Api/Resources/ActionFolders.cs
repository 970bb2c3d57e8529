/*
 * Exposes the "actionfolders" REST resource through the base Resource class and adds no members.
 */
using Fenvirex.Api.Rest.Core;

namespace Fenvirex.Office.Common.Api.Resources
{
    public class ActionFolders : Resource
    {
        public ActionFolders(ApiClient api) : base(api, "actionfolders")
        {
        }
    }
}
