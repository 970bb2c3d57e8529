/*
 * Loads the participants of one action and builds list items from them, and starts an email to the
 * participants a user selects. SetDetails stores the action id that a later load queries.
 * LoadRecords fetches only once until Reset re-arms it.
 */
using System.Collections.Generic;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Linq;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.UI.ViewModels;
using Fenvirex.Office.Outlook2013.Helpers;

namespace Fenvirex.Office.Outlook2013.UI.ViewModels
{
    public class ParticipantListViewModel : ViewModelBase
    {

        private bool loading;

        public bool Loading
        {
            get { return loading; }
            set
            {
                if (value == loading) return;
                loading = value;
                OnPropertyChanged("Loading");
            }
        }

        private List<ParticipantListItemViewModel> participants;

        public List<ParticipantListItemViewModel> Participants
        {
            get { return participants; }
            set
            {
                if (Equals(value, participants)) return;
                participants = value;
                OnPropertyChanged("Participants");
            }
        }

        private readonly FenvirexApi api;
        private string actionId;
        /// <summary>
        /// Set on the first LoadRecords call; only Reset clears it.
        /// </summary>
        private bool initialLoad;


        public ParticipantListViewModel(FenvirexApi api)
        {
            this.api = api;
        }

        public void SetDetails(string actionId)
        {
            this.actionId = actionId;
        }

        public void ClearDetails()
        {
            Participants = null;
        }

        public void Reset()
        {
            initialLoad = false;
        }

        public async Task LoadRecords()
        {
            if (!initialLoad)
            {
                // The flag is set before awaiting, so a second call made during the fetch does not
                // start another request.
                initialLoad = true;
                await LoadRecordsAsync();
            }
        }

        private async Task<bool> LoadRecordsAsync()
        {
            Loading = true;
            // Filters by the stored action id and asks for the related participant and participant
            // type records.
            var apiComponents = new Dictionary<string, string>
            {
                { "action", actionId },
                { "include", "participant,participantType" }
            };

            var response = await api.Resources.ActionParticipants.GetAll(apiComponents);

            // A null response leaves the previous Participants list in place, and the method
            // returns false.
            if (response != null)
            {
                // Entries for the same participant merge into one item: entries typed "Client" and
                // "Witness" give one item labelled "Client, Witness".
                Participants = response.GroupBy(ap => ap.participant).Select(apg => new ParticipantListItemViewModel(apg.Key, string.Join(", ", apg.Select(ap => ap.participantType.name)))).ToList();
            }

            Loading = false;
            return response != null;
        }

        public void EmailParticipants(List<ParticipantListItemViewModel> selectedItems)
        {
            var emailAddresses = new List<string>();

            foreach (var selectedItem in selectedItems)
            {
                if (selectedItem == null) continue;
                var address = selectedItem.ParticipantEmail;
                // Null items, empty addresses and repeats are skipped, and first-seen order is
                // kept: a, null, "", a, b gives a, b.
                if (!string.IsNullOrEmpty(address) && !emailAddresses.Contains(address))
                {
                    emailAddresses.Add(address);
                }
            }

            MailHelper.CreateMail(emailAddresses);
        }
    }
}
