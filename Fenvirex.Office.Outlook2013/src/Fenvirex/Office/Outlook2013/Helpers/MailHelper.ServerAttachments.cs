/*
 * Fetches attachment records from the server for a list of email ids, 15 ids per request, each
 * request asking for attachments whose email is in that batch along with chosen email fields, and
 * gathers them into one list. Progress goes to the dynamic view model, and null is returned if it
 * is cancelled between batches or a batch returns null.
 */
using System.Linq;

namespace Fenvirex.Office.Outlook2013.Helpers
{
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using Fenvirex.Office.Common.Api;

	public static partial class MailHelper
	{
	    /// <summary>
	    /// Get all of the attachments that are associated with the provided list of emails.
	    /// </summary>
	    /// <param name="vm"></param>
	    /// <param name="emails"></param>
	    /// <param name="api"></param>
	    /// <returns></returns>
	    public static async Task<List<object>> GetAttachments(dynamic vm, List<string> emails, FenvirexApi api)
	    {
		    await vm.UpdateState("Retrieving attachments from server", "");

		    var data = new List<object>();

		    // Ceiling division: 31 ids give 2 full pages plus a remainder, so 3 batches.
		    var pages = emails.Count / 15;
		    if (emails.Count % 15 > 0)
		    {
			    pages++;
		    }

		    for (var page = 0; page < pages; page++)
		    {
			    if (vm.Cancelled)
			    {
				    return null;
			    }

			    var batchIds = emails.Skip(page * 15).Take(15);
			    var filter = "email in (" + string.Join(",", batchIds) + ")";

			    List<object> attachments = await api.Resources.Attachments.GetAll(new Dictionary<string, string>()
			    {
				    {"filter", filter},
				    {"include", "email"},
				    {"pageSize", "50"},
				    {"fields[emails]", "id,to,from,subject,sentTimestamp,createdBy"},
			    }, null, "");

			    // A null batch discards everything gathered so far.
			    if (attachments == null)
			    {
				    return null;
			    }

			    data.AddRange(attachments);
		    }

		    return data;
	    }
    }
}
