/*
 * Keeps the time records of one action for a detail panel, along with the editor for adding one.
 * SetAction must be called before loading or saving, since every request uses the stored action
 * id. LoadRecords fetches once until Reset, while LoadRecordsAsync always fetches and replaces
 * Records. CreateRecord clears the editor fields and loads the activity and rate lists the first
 * time. SaveRecord posts the fields and reloads on success, with the view binding the editor's
 * strings and selections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.UI.Interfaces;

namespace Fenvirex.Office.Common.UI.ViewModels
{
    /// <summary>
    /// View model for one action's time records: lists them newest first and creates new ones with
    /// an activity, a rate and the actual and billable minutes.
    /// </summary>
    public class RecordsViewModel : ViewModelBase, IDetailViewModel
    {
        private readonly FenvirexApi api;
        private string actionId;
        /// <summary>
        /// Set before the first fetch begins and cleared only by Reset, so LoadRecords fetches at
        /// most once between resets, even when that fetch fails.
        /// </summary>
        private bool initialLoad;

        private ObservableCollection<TimeRecordViewModel> records;
        public ObservableCollection<TimeRecordViewModel> Records
        {
            get { return records; }
            set { if (value != records) { records = value; OnPropertyChanged("Records"); } }
        }

        /// <summary>
        /// Activities are the api's dynamic objects, so SaveRecord reads each one's id at runtime.
        /// </summary>
        private List<dynamic> activities;
        public List<dynamic> Activities
        {
            get { return activities; }
            set { if (value != activities) { activities = value; OnPropertyChanged("Activities"); } }
        }

        private List<RateViewModel> rates;
        public List<RateViewModel> Rates
        {
            get { return rates; }
            set { if (value != rates) { rates = value; OnPropertyChanged("Rates"); } }
        }

        private dynamic selectedActivity;
        public dynamic SelectedActivity
        {
            get { return selectedActivity; }
            set { if (value != selectedActivity) { selectedActivity = value; OnPropertyChanged("SelectedActivity"); } }
        }

        private RateViewModel selectedRate;
        public RateViewModel SelectedRate
        {
            get { return selectedRate; }
            set { if (value != selectedRate) { selectedRate = value; OnPropertyChanged("SelectedRate"); } }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set { if (value != description) { description = value; OnPropertyChanged("Description"); } }
        }

        private string actual;
        public string Actual
        {
            get { return actual; }
            set { if (value != actual) { actual = value; OnPropertyChanged("Actual"); } }
        }

        private string billable;
        public string Billable
        {
            get { return billable; }
            set { if (value != billable) { billable = value; OnPropertyChanged("Billable"); } }
        }

        private bool showBillable;
        public bool ShowBillable
        {
            get { return showBillable; }
            set { if (value != showBillable) { showBillable = value; OnPropertyChanged("ShowBillable"); } }
        }

        private bool newRecord;
        /// <summary>
        /// True while the new-record editor is open.
        /// </summary>
        public bool NewRecord
        {
            get { return newRecord; }
            set { if (value != newRecord) { newRecord = value; OnPropertyChanged("NewRecord"); } }
        }

        public RecordsViewModel(FenvirexApi api)
        {
            this.api = api;
        }

        public void SetAction(string actionId)
        {
            this.actionId = actionId;
        }

        /// <summary>
        /// LoadRecords only fetches once until Reset is called.
        /// </summary>
        public void Reset()
        {
            initialLoad = false;
        }

        public async Task LoadRecords()
        {
            // The flag is set before the await, so a second call made while the first fetch is
            // still running returns at once instead of fetching again.
            if (!initialLoad)
            {
                initialLoad = true;
                await LoadRecordsAsync();
            }
        }

        public async Task<ObservableCollection<dynamic>> LoadRecordsAsync()
        {
            // Clearing first leaves the list empty while the fetch runs, and it stays null when
            // the api returns no list.
            Records = null;

            // Asks for at most 200 records of this action, each with its activity and rate
            // included; records past that count are not shown.
            var list = await api.Resources.TimeRecords.GetAll(new Dictionary<string, string>
            {
                { "action", actionId },
                { "include", "activity,rate" },
                { "sort", "-createdTimestamp" },
                { "pageSize", "200" }
            });

            ObservableCollection<dynamic> result = null;
            // The raw list returned to the caller and the wrapped Records come from the same
            // fetch, and a null result tells UpdateRecord the reload failed.
            if (list != null)
            {
                result = new ObservableCollection<dynamic>(list);
                Records = new ObservableCollection<TimeRecordViewModel>(list.Select(r => new TimeRecordViewModel(r)));
            }

            return result;
        }

        /// <summary>
        /// Opens an empty record, with the activities and rates to choose from.
        /// </summary>
        public async Task<bool> CreateRecord()
        {
            Description = "";
            Actual = "";
            Billable = "";
            SelectedActivity = null;
            SelectedRate = null;
            ShowBillable = false;
            // The editor opens before the lists load, so it is already open even when CreateRecord
            // returns false.
            NewRecord = true;

            // Each list is fetched only while it is null, so it is loaded once and kept for later
            // records; a failed fetch leaves it null and the next CreateRecord tries again.
            if (Activities == null)
            {
                Activities = await api.Resources.TimeRecordActivities.GetAll(new Dictionary<string, string> { { "pageSize", "200" } });
            }
            if (Rates == null)
            {
                var list = await api.Resources.Rates.GetAll(new Dictionary<string, string> { { "pageSize", "200" } });
                Rates = list == null ? null : list.Select(r => new RateViewModel(r)).ToList();
            }

            // False when either list could not be loaded.
            return Activities != null && Rates != null;
        }

        /// <summary>
        /// Fetches the action's records again.
        /// </summary>
        public async Task<bool> UpdateRecord()
        {
            return await LoadRecordsAsync() != null;
        }

        /// <summary>
        /// Sends the new record; nothing is sent without an actual time. The editor closes and the
        /// list reloads when it was saved.
        /// </summary>
        public async Task<bool> SaveRecord()
        {
            // An empty or null Actual returns false with no request and leaves the editor open.
            if (string.IsNullOrEmpty(Actual))
            {
                return false;
            }

            var response = await api.Resources.TimeRecords.CreateTimeRecordAsync(
                actionId,
                Description,
                SelectedActivity == null ? null : (string)SelectedActivity.id.ToString(),
                SelectedRate == null ? null : SelectedRate.Id,
                Actual,
                ShowBillable ? Billable : null,
                Actual);

            // A null response counts as failure, and the editor stays open so the user can try
            // again.
            var success = response != null && response.Success;
            if (success)
            {
                NewRecord = false;
                await LoadRecordsAsync();
            }
            return success;
        }

        public void CancelRecord()
        {
            NewRecord = false;
        }

        /// <summary>
        /// Turns typed time into whole minutes (DateHelper.ValidateTime).
        /// </summary>
        public string ValidateTime(string input)
        {
            return DateHelper.ValidateTime(input);
        }
    }
}
