/*
 * Groups one client object per API endpoint, so callers reach every resource through a single
 * instance. The ApiClient constructor builds each endpoint object around the same client. The
 * empty constructor leaves every field null.
 */
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Messages.Responses;
using System.Net.Http;
using fastJSON;

namespace Fenvirex.Office.Common.Api.Resources
{
    public class Resources
    {
        //After adding a new API endpoint class, add to this list
        public Actions Actions;
        public Documents Documents;
        public ActionFolders ActionFolders;
        public Users Users;
        public Emails Emails;
        public EmailAssociations EmailAssociations;
        public Attachments Attachments;
        public Filenotes Filenotes;
        public Files Files;
        public Settings Settings;
        public Tasks Tasks;
        public TimeRecordActivities TimeRecordActivities;
        public TimeRecords TimeRecords;
        public ActionParticipants ActionParticipants;
        public Participants Participants;
        public Rates Rates;

        /// <summary>
        /// Every endpoint field stays null here, so a Resources made this way cannot reach any
        /// endpoint.
        /// </summary>
        public Resources()
        {

        }

        /// <summary>
        /// Each of the sixteen endpoint objects receives this same ApiClient instance rather than
        /// its own.
        /// </summary>
        public Resources(ApiClient api)
        {
            Actions = new Actions(api);
            Documents = new Documents(api);
            ActionFolders = new ActionFolders(api);
            Users = new Users(api);
            Emails = new Emails(api);
            EmailAssociations = new EmailAssociations(api);
            Attachments = new Attachments(api);
            Filenotes = new Filenotes(api);
            Files = new Files(api);
            Settings = new Settings(api);
            Tasks = new Tasks(api);
            TimeRecordActivities = new TimeRecordActivities(api);
            TimeRecords = new TimeRecords(api);
            ActionParticipants = new ActionParticipants(api);
            Participants = new Participants(api);
            // A field added to the list above must also be assigned here, or it stays null even
            // with this constructor.
            Rates = new Rates(api);
        }
    }
}
