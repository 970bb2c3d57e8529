/*
 * Posts one time record to the "timerecords" resource. Blank text inputs are normalised first. The
 * values are then placed in an anonymous object with action, rate and activity under
 * relationships, and the one-item list is unwrapped so a single object is serialised.
 */
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Messages.Responses;
using fastJSON;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenvirex.Office.Common.Api.Resources
{
    public class TimeRecords : Resource
    {
        public TimeRecords(ApiClient api) : base(api, "timerecords")
        {
        }

        public async Task<ApiResourceResponse<dynamic>> CreateTimeRecordAsync(
            string action, string description, string activity, string rate, string actual, string billable, string time)
        {
            // Convert to correct rest api format
            if (string.IsNullOrEmpty(description) || string.IsNullOrWhiteSpace(description))
            {
                description = null;
            }

            if (string.IsNullOrEmpty(activity) || string.IsNullOrWhiteSpace(activity))
            {
                activity = null;
            }

            if (string.IsNullOrEmpty(rate) || string.IsNullOrWhiteSpace(rate))
            {
                rate = null;
            }

            // Blank description, activity and rate become null, but blank actual and billable
            // quantities default to "0"; for example, actual = "  " is sent as "0". time gets no
            // such check and is sent as given.
            if (string.IsNullOrEmpty(actual) || string.IsNullOrWhiteSpace(actual))
            {
                actual = "0";
            }

            if (string.IsNullOrEmpty(billable) || string.IsNullOrWhiteSpace(billable))
            {
                billable = "0";
            }

            // All quantities stay strings; nothing here parses or range-checks them before they
            // are sent.
            var timeRecord = new
            {
                quantity = time,
                quantityActual = actual,
                quantityBillable = billable,
                description,
                relationships = new
                {
                    action,
                    rate,
                    activity
                }
            };

            var timeRecords = new List<dynamic>
            {
                timeRecord
            };

            // If only one associate then sending a list will cause an error
            string json;
            if (timeRecords.Count == 1)
            {
                json = JSON.ToJSON(new
                {
                    timerecords = Enumerable.Single(timeRecords)
                });
            }
            else
            {
                json = JSON.ToJSON(new
                {
                    timerecords = timeRecords
                });
            }

            return await InsertAsync(json);
        }
    }
}
