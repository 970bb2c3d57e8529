/*
 * Exposes the "timerecordactivities" REST resource through the base Resource class and adds no
 * members.
 */
using Fenvirex.Api.Rest.Core;

namespace Fenvirex.Office.Common.Api.Resources
{
    public class TimeRecordActivities : Resource
    {
        public TimeRecordActivities(ApiClient api) : base(api, "timerecordactivities")
        {
        }
    }
}
