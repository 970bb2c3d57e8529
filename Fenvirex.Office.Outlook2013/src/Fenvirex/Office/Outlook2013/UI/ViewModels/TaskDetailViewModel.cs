/*
 * Holds one task's fields as strings for the task window, copied from a dynamic service record in
 * the constructor or left blank when there is none. SetDetails is awaited after construction to
 * load the rates and preselect one using the rate link read from the record. SaveTask turns the
 * fields into an anonymous payload, filling blanks with defaults, and then either creates or
 * updates the task depending on whether a record id was captured. After a successful save, it
 * reloads the owning TaskListViewModel. ValidateDetails and ValidateTime are separate checks that
 * the window calls itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.UI.ViewModels;

namespace Fenvirex.Office.Outlook2013.UI.ViewModels
{
    /// <summary>
    /// One task of an action, as the task window shows and saves it. Times are edited in minutes.
    /// A task built without a service record is new and is created for the action when saved.
    /// </summary>
    public class TaskDetailViewModel : ViewModelBase
    {
        private readonly TaskListViewModel taskList;
        private readonly FenvirexApi api;
        private readonly string actionId;
        /// <summary>
        /// Set only from the record's id in the constructor; when it stays null, IsNew is true and
        /// SaveTask creates instead of updating.
        /// </summary>
        private readonly string taskId;
        /// <summary>
        /// Read from the record's links and used only by SetDetails to choose the preselected rate.
        /// </summary>
        private readonly string rateId;

        private string name;
        public string Name
        {
            get { return name; }
            set { if (value != name) { name = value; OnPropertyChanged("Name"); } }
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

        private string status;
        public string Status
        {
            get { return status; }
            set { if (value != status) { status = value; OnPropertyChanged("Status"); } }
        }

        private string priority;
        public string Priority
        {
            get { return priority; }
            set { if (value != priority) { priority = value; OnPropertyChanged("Priority"); } }
        }

        private string dueDate;
        public string DueDate
        {
            get { return dueDate; }
            set { if (value != dueDate) { dueDate = value; OnPropertyChanged("DueDate"); } }
        }

        private List<RateViewModel> rates;
        public List<RateViewModel> Rates
        {
            get { return rates; }
            set { if (value != rates) { rates = value; OnPropertyChanged("Rates"); } }
        }

        private RateViewModel selectedRate;
        public RateViewModel SelectedRate
        {
            get { return selectedRate; }
            set { if (value != selectedRate) { selectedRate = value; OnPropertyChanged("SelectedRate"); } }
        }

        private bool loadingRates;
        public bool LoadingRates
        {
            get { return loadingRates; }
            set { if (value != loadingRates) { loadingRates = value; OnPropertyChanged("LoadingRates"); } }
        }

        private bool nameInvalid;
        public bool NameInvalid
        {
            get { return nameInvalid; }
            set { if (value != nameInvalid) { nameInvalid = value; OnPropertyChanged("NameInvalid"); } }
        }

        private string actionButtonText;
        public string ActionButtonText
        {
            get { return actionButtonText; }
            set { if (value != actionButtonText) { actionButtonText = value; OnPropertyChanged("ActionButtonText"); } }
        }

        private string title;
        public string Title
        {
            get { return title; }
            set { if (value != title) { title = value; OnPropertyChanged("Title"); } }
        }

        public bool IsNew
        {
            get { return taskId == null; }
        }

        /// <summary>
        /// The cast to object binds this call at compile time to the four-argument constructor with
        /// a null actionId, so the action comes from the record's links instead.
        /// </summary>
        public TaskDetailViewModel(TaskListViewModel taskList, dynamic task, FenvirexApi api)
            : this(taskList, (object)task, api, null)
        {
        }

        public TaskDetailViewModel(TaskListViewModel taskList, dynamic task, FenvirexApi api, string actionId)
        {
            this.taskList = taskList;
            this.api = api;
            this.actionId = actionId;

            if (task != null)
            {
                taskId = task.id.ToString();
                Name = task.name;
                Description = task.description;
                Status = task.status;
                Priority = task.priority;
                DueDate = task.dueTimestamp;
                // A missing quantity becomes an empty string so the box shows blank; SaveTask
                // sends a blank as "0".
                Actual = task.quantityActual == null ? "" : task.quantityActual.ToString();
                Billable = task.quantityBillable == null ? "" : task.quantityBillable.ToString();
                if (task.links != null)
                {
                    // An actionId passed in takes priority; the record's action link is used only
                    // when none was given, as with the three-argument constructor.
                    this.actionId = actionId ?? (string)(task.links.action == null ? null : task.links.action.ToString());
                    rateId = task.links.rate == null ? null : task.links.rate.ToString();
                }
            }
        }

        /// <summary>
        /// Sets the window's texts and loads the rates to choose from; the task's own rate is
        /// selected, or the first one when it has none.
        /// </summary>
        public async Task SetDetails(string actionButtonText, string title)
        {
            ActionButtonText = actionButtonText;
            Title = title;
            LoadingRates = true;

            // Asks for the rates in one call with a page size of 200; only what this call returns
            // is offered.
            var list = await api.Resources.Rates.GetAll(new Dictionary<string, string> { { "pageSize", "200" } });
            // A null result becomes an empty list, so Rates is never null for the lookup below or
            // for the view.
            Rates = list == null ? new List<RateViewModel>() : list.Select(r => new RateViewModel(r)).ToList();
            // If rateId is null or not among the loaded rates, the first rate is chosen; with no
            // rates at all, SelectedRate is null and SaveTask sends a null rate.
            SelectedRate = Rates.FirstOrDefault(r => r.Id == rateId) ?? Rates.FirstOrDefault();

            LoadingRates = false;
        }

        /// <summary>
        /// Creates the new task for its action, or completes the existing one; the action's task
        /// list is loaded again after a successful save.
        /// </summary>
        public async Task<bool> SaveTask()
        {
            // Local time is converted to UTC and formatted with "u", the universal sortable form
            // yyyy-MM-dd HH:mm:ssZ.
            var now = TimeZoneInfo.ConvertTimeToUtc(DateTime.Now).ToString("u");
            // Blank fields get defaults: priority "Normal", due date now, and both quantities "0".
            // A new task keeps its status, or "Not Started" if that is blank, and has no
            // completion time. An existing task is always sent as "Complete" with
            // completedTimestamp set to now, so saving an existing task completes it.
            var task = new
            {
                name = Name,
                description = Description,
                priority = string.IsNullOrEmpty(Priority) ? "Normal" : Priority,
                status = IsNew ? (string.IsNullOrEmpty(Status) ? "Not Started" : Status) : "Complete",
                dueTimestamp = string.IsNullOrEmpty(DueDate) ? now : DueDate,
                completedTimestamp = IsNew ? null : now,
                quantityActual = string.IsNullOrEmpty(Actual) ? "0" : Actual,
                quantityBillable = string.IsNullOrEmpty(Billable) ? "0" : Billable,
                relationships = new
                {
                    action = actionId,
                    rate = SelectedRate == null ? null : SelectedRate.Id
                }
            };

            // IsNew decides the call: create for a task without a record id, update by taskId
            // otherwise.
            var response = IsNew
                ? await api.Resources.Tasks.CreateTaskAsync(task)
                : await api.Resources.Tasks.UpdateTaskAsync(task, taskId);

            // On failure, the service errors are logged and false is returned before the task list
            // is refreshed.
            if (!response.Success)
            {
                ErrorHelper.LogMessage("TaskDetailViewModel.SaveTask failed");
                ErrorHelper.LogMessage(response.ErrorsToString());
                return false;
            }

            // Reloads the action's task list only after a successful save, so the list shows the
            // created or completed task.
            await taskList.RefreshTasks();
            return true;
        }

        /// <summary>
        /// Turns typed time into whole minutes (DateHelper.ValidateTime).
        /// </summary>
        public string ValidateTime(string input)
        {
            return DateHelper.ValidateTime(input);
        }

        /// <summary>
        /// A task needs a name; an empty one sets NameInvalid.
        /// </summary>
        public bool ValidateDetails()
        {
            // Only a null or empty name is rejected; a name made only of spaces passes.
            NameInvalid = string.IsNullOrEmpty(Name);
            return !NameInvalid;
        }
    }
}
