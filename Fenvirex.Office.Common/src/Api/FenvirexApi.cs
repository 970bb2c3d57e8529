using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenvirex.Api.Rest.Core;
using fastJSON;
using Fenvirex.Office.Common.Api.Resources;
using Fenvirex.Office.Common.Helpers;

namespace Fenvirex.Office.Common.Api
{
	/// <summary>
	/// Acts as a gateway to our API, and represents an easier way to interact with resources without needing to know the specifics of our API,
	/// such as filter field names, include strings etc.
	/// </summary>
	public class FenvirexApi
	{
		private const string UserInfoSettings = "UserInfo";
		private const string ActionAliasSetting = "ActionAlias";
		private const string UtbmsSetting = "Utbms";
		
		public readonly Resources.Resources Resources;
		
		private readonly Settings settings;
		private readonly ApiClient api;

		public bool Authorized { get { return api != null && api.Authorized; } }
		public bool UseUtbms { get { return this.settings.GetSettings<bool>(UtbmsSetting); } private set { this.settings.SaveSettings(UtbmsSetting, value); } }
		public UserInfo CurrentUser { get { return this.settings.GetSettings<UserInfo>(UserInfoSettings) ?? UserInfo.Empty(); } private set { this.settings.SaveSettings(UserInfoSettings, value); } }
		public string ActionAlias { get { return this.settings.GetSettings<string>(ActionAliasSetting) ?? Fenvirex.Office.Common.Constants.DefaultActionAlias; } private set { this.settings.SaveSettings(ActionAliasSetting, value); } }
		
		public string UserAgent { get; private set; }

		/// <summary>
		/// Creates a new instance with the given context.
		/// </summary>
		/// <param name="api"></param>
		/// <param name="resources"></param>
		/// <param name="settings"></param>
		/// <param name="userAgent"></param>
		public FenvirexApi(ApiClient api, Resources.Resources resources, Settings settings, string userAgent)
		{
			this.api = api;
			this.settings = settings;
			Resources = resources;
			UserAgent = userAgent;
			
			this.api.AuthorizationChanged += this.AuthorizationChanged;
			// This is a process-wide fastJSON setting, so it affects every other JSON user in the
			// add-in as well.
			JSON.Parameters.UseExtensions = false;
		}

		#region Event Handlers

		private async void AuthorizationChanged(object sender)
		{
			if (Authorized)
			{
				// Settings are loaded before subscribers hear of the change, so handlers see the
				// current user and aliases. If loading fails, the handler is not raised here and
				// authorization is reset instead.
				var updateSuccess = await this.UpdateSettings();

				if (updateSuccess)
				{
					this.OnAuthChanged();
				}
				else
				{
					// it failed for some reason, reset the authentication to ensure we're not in a half broken state
					await api.ResetAuthorization();
				}
			}
			else
			{
				this.OnAuthChanged();
			}
		}

		public delegate void AuthChangedEventHandler(object sender, EventArgs e);

		public event AuthChangedEventHandler AuthChanged;

		private void OnAuthChanged()
		{
			var handler = this.AuthChanged;
			handler?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region Settings

		/// <summary>
		/// Updates our organisation settings from Fenvirex.
		/// </summary>
		public async Task<bool> UpdateSettings()
		{
			// The && short-circuits, so app settings are only fetched once the current user has
			// loaded.
			return await SetOrgDetails() && await SetAppSettings();
		}

		async Task<bool> SetOrgDetails()
		{
			ErrorHelper.LogMessage("FenvirexApi.SetOrgDetails");

			if (Authorized)
			{
				var response = await Resources.Users.GetCurrentUser();

				if (response.Success && response.Resources != null)
				{
					var user = response.Resources.SingleOrDefault();

					if (user != null)
					{
						CurrentUser = new UserInfo(user.division.participant.displayName, user.orgKey, user.participant.displayName, user.participant.id.ToString());
						return true;
					}
				}
			}

			// Any failure clears the stored user, so a user from an earlier session never remains
			// after sign-in fails.
			CurrentUser = UserInfo.Empty();
			return false;
		}

		/// <summary>
		/// Gets organisation level settings that require no special permissions.
		/// </summary>
		async Task<bool> SetAppSettings()
		{
			ErrorHelper.LogMessage("FenvirexApi.SetAppSettings");

			if (Authorized)
			{
				var allAppSettings = await Resources.Settings.GetAppSettings();

				if (allAppSettings != null)
				{
					var actionAlias = allAppSettings.FirstOrDefault(s => s.id.Equals("action_alias"));

					// When the setting is absent, the stored alias is left as it was. ActionAlias
					// then falls back to "Action" only if nothing was ever saved. UseUtbms follows
					// the same rule below.
					if (actionAlias != null)
					{
						ActionAlias = actionAlias.value;
					}

					var utbmsSetting = allAppSettings.FirstOrDefault(s => s.id == "time_billing_utbms_ledes_codes_enabled");

					if (utbmsSetting != null)
					{
						// Only the exact value "T" turns the option on.
						UseUtbms = utbmsSetting.value == "T";
					}

					return true;
				}
			}

			return false;
		}

		#endregion

		/// <summary>
		/// Grabs actions with the given email address. Returns a ready to use list of Fenvirex actions.
		/// </summary>
		public async Task<List<dynamic>> GetRelatedActionListAsync(string senderEmailAddress, List<string> recipientAddresses, string conversationId, string messageId, CancellationToken cancellationToken)
		{
			ErrorHelper.LogMessage("FenvirexApi.GetRelatedActionListAsync");

			// make sure function wasn't called with no arguments
			if (recipientAddresses == null || ((recipientAddresses.Count == 0) && (String.IsNullOrEmpty(senderEmailAddress))))
				return new List<dynamic>();

			var participantEmails = new List<string>();
			var addressLength = 0;
			if (senderEmailAddress != null)
			{
				participantEmails.Add(senderEmailAddress);
				addressLength = senderEmailAddress.Length;
			}

			// Get addresses from recipients until hit length limit of 260 characters
			participantEmails.AddRange(recipientAddresses.TakeWhile(a => ((addressLength += a.Length) <= 260)));

			// Build OData string
			var searchTerm = "action.isDeleted = 'F' AND action.status in ('Active','Inactive')";

			// The signed-in user is excluded, so being on the email yourself does not match every
			// action you take part in. When no user is stored, this uses the UserId from
			// UserInfo.Empty().
			searchTerm += " AND participant.id <> " + CurrentUser.UserId;

			searchTerm += " AND participant.email in (" + string.Join(",", participantEmails.Select(a => "'" + a.Trim('\'').Replace("'", "\\'") + "'")) + ")";

			var queryResults = await GetActionListAsync("filter", Uri.EscapeDataString(searchTerm), cancellationToken);

			// Only actions where this participant holds the action type's primary participant role
			// count, so matching someone in a secondary role does not surface the action.
			// Duplicates are removed before the cap of 50, so the cap counts distinct actions.
			var actionIds = GetCompleteActionlist(queryResults).Take(50).ToList(); // limit to 50 actions

			return await GetActionListAsync(actionIds, cancellationToken); // this will grab attached participants and then format
		}

		/// <summary>
		/// Extracts all action ids from the query results.
		/// </summary>
		List<string> GetCompleteActionlist(List<dynamic> queryResults)
		{
			// An action with no type or no primary participant type is skipped, because there
			// would be no role to compare against.
			return queryResults.Where(ap => ap.action.actionType != null && ap.action.actionType.primaryParticipantType != null && ap.participantType.id == ap.action.actionType.primaryParticipantType.id)
				.Select(ap => (string)ap.action.id.ToString())
				.Distinct().ToList();
		}

		/// <summary>
		/// Returns a ready to use action list from the given action ids.
		/// </summary>
		public async Task<List<dynamic>> GetActionListAsync(List<string> actionIds, CancellationToken cancellationToken)
		{
			// With an empty id list this becomes "action in  ()". The service is still called with
			// that filter.
			var actionString = "action in  (" + string.Join(",", actionIds.Select(a => "'" + a + "'")) + ")";

			var queryResults = await GetActionListAsync("filter", Uri.EscapeDataString(actionString), cancellationToken);
			
			return FormatActionList(queryResults);
		}
		
		/// <summary>
		/// Gets actions from a resource, which is then ready for displaying in a menu.
		/// </summary>
		async Task<List<dynamic>> GetActionListAsync(string searchField, string searchTerm, CancellationToken cancellationToken)
		{
			var filter = new Dictionary<string, string>
			{
				{ searchField, searchTerm },
				{
					"fields[actions]",
					"id,name,modifiedTimestamp,assignedTo,actionType,primaryParticipants,status"
				},
				{
					"fields[participants]",
					"id,displayName,firstName,middleName,lastName"
				},
				{
					"fields[actionTypes]",
					"primaryParticipantType"
				},
				{
					"include",
					"action,action.assignedTo,action.actionType,action.actionType.primaryParticipantType,participant,participantType"
				}
			};

			var results = await Resources.ActionParticipants.GetAll(cancellationToken, filter);

			// A null result becomes an empty list, so callers can always enumerate the result.
			if (results == null)
				return new List<dynamic>();

			return results;
		}
		
		/// <summary>
		/// Provided a list of actions, formats them for display
		/// </summary>
		List<dynamic> FormatActionList(List<dynamic> actionResults)
		{
			var actions = new List<dynamic>();

			try
			{
				// Each action shows once, built from its first row. Its primary participants are
				// joined with "; ", and each participant appears only once.
				actions.AddRange(actionResults
					.GroupBy(ap => ap.action.id)
					.Select(apg => new
					{
						status = apg.First().action.status,
						modifiedTimestamp = apg.First().action.modifiedTimestamp,
						id = apg.First().action.id,
						name = apg.First().action.name,
						actionTypeName = apg.First().action.actionType != null ? apg.First().action.actionType.name : "",
						actionType = apg.First().action.actionType,
						assignedTo = apg.First().action.assignedTo,
						primaryParticipants = (apg.First().action.actionType != null && apg.First().action.actionType.primaryParticipantType != null)
							? string.Join("; ", apg.Where(ap => ap.participantType.id == ap.action.actionType.primaryParticipantType.id).GroupBy(ap => ap.participant.id).Select(pg => pg.First().participant.displayName))
							: ""
					})
					.OrderBy(a => a.status)
					.ThenByDescending(a => a.modifiedTimestamp));
			}
			catch (Exception e)
			{
				// If the shape of a result is unexpected, the error is logged and the actions
				// gathered so far are returned, which is normally an empty list.
				ErrorHelper.LogException(e, "Error grouped queried actions");
			}

			return actions;
		}

		/// <summary>
		/// Gets the URL of the API endpoint
		/// </summary>
		public string ApiEndpoint()
		{
			return api.ApiEndpoint();
		}

		#region Authorization

		/// <summary>
		/// Authorizes with our API and returns whether it succeeded
		/// </summary>
		/// <returns></returns>
		public async Task<bool> AuthorizeApiAsync()
		{
			ErrorHelper.LogMessage("FenvirexApi.AuthorizeApiAsync");
			return await api.Authorize();
		}

		/// <summary>
		/// If authorizing, this will cancel the authorization process.
		/// </summary>
		public void CancelAuthorize()
		{
			ErrorHelper.LogMessage("FenvirexApi.CancelAuthorize");
			api.CancelAuthorize();
		}

		/// <summary>
		/// Resets the authentication, so that future calls will require the user log in again.
		/// </summary>
		/// <returns></returns>
		public async Task ResetAuth()
		{
			ErrorHelper.LogMessage("FenvirexApi.ResetAuth");
			await api.ResetAuthorization();
		}

		#endregion
	}
}
