/*
 * Backs the task completion pane. The constructor copies a task's fields into bindable properties
 * and shows stored hours as whole minutes. SetDetails then fills in the button text, the title,
 * the completion time and the rate list from the API, and setting Rates also picks the selected
 * rate. ValidateTime turns typed time into minutes, and ValidateDetails flags an empty name.
 * SaveTask converts minutes back to hours, writes the edited values onto the same task object and
 * sends that object to the API.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fenvirex.Api.Models;


namespace Fenvirex.Office.Outlook2013.UI.Action.Task
{
    /// <summary>
    /// View model for viewing a details of a task.
    /// </summary>
    public class TaskDetailViewModel: ViewModelBase
    {
        // For getting rates.
        private Fenvirex.Api.FenvirexApiClient api;

        /// <summary>
        /// The task being edited. SaveTask changes this object in place before sending it, and the
        /// Rates setter reads its current rate.
        /// </summary>
        private Fenvirex.Api.Models.Task task;

        private List<Rate> rates;

        /// <summary>
        /// Each new list also resets SelectedRate. If the task has a rate, the entry with the same
        /// rate_id is chosen, or null if none matches; otherwise the first rate is chosen, or null
        /// for an empty list.
        /// </summary>
        public List<Rate> Rates {
            get { return rates; }
            set {
                if (value != rates) {
                    rates = value;
                    OnPropertyChanged("Rates");
                    if (task.rate != null) {
                        SelectedRate = rates.FirstOrDefault(r => r.rate_id == task.rate.rate_id);
                    }
                    else {
                        SelectedRate = rates.FirstOrDefault();
                    }
                }
            }
        }

        private Rate selectedRate;

        public Rate SelectedRate { 
            get { return selectedRate; }
            set {
                if (value != selectedRate) {
                    selectedRate = value;
                    OnPropertyChanged("SelectedRate");
                }
            }
        }

        private bool loadingRates;

        /// <summary>
        /// True while SetDetails is waiting for the rate list.
        /// </summary>
        public bool LoadingRates
        {
            get { return loadingRates; }
            set
            {
                if (value != loadingRates)
                {
                    loadingRates = value;
                    OnPropertyChanged("LoadingRates");
                }
            }
        }

        private bool nameInvalid;

        /// <summary>
        /// Set by ValidateDetails when Name is empty.
        /// </summary>
        public bool NameInvalid
        {
            get { return nameInvalid; }
            set
            {
                if (value != nameInvalid)
                {
                    nameInvalid = value;
                    OnPropertyChanged("NameInvalid");
                }
            }
        }

        private bool completedDateInvalid;

        public bool CompletedDateInvalid
        {
            get { return completedDateInvalid; }
            set
            {
                if (value != completedDateInvalid)
                {
                    completedDateInvalid = value;
                    OnPropertyChanged("CompletedDateInvalid");
                }
            }
        }

        private string name;

        public string Name {
            get { return name; }
            set {
                if (value != name)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private string description;

        public string Description {
            get { return description; }
            set {
                if (value != description)
                {
                    description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        private string actual;

        /// <summary>
        /// Actual and Billable hold whole minutes as text, and SaveTask turns them back into hours.
        /// </summary>
        public string Actual
        {
            get { return actual; }
            set
            {
                if (value != actual)
                {
                    actual = value;
                    OnPropertyChanged("Actual");
                }
            }
        }

        private string billable;

        public string Billable
        {
            get { return billable; }
            set
            {
                if (value != billable)
                {
                    billable = value;
                    OnPropertyChanged("Billable");
                }
            }
        }

        private string actionButtonText;

        public string ActionButtonText
        {
            get { return actionButtonText; }
            set
            {
                if (value != actionButtonText)
                {
                    actionButtonText = value;
                    OnPropertyChanged("ActionButtonText");
                }
            }
        }

        private DateTime completedDate;

        /// <summary>
        /// Set to the current time on each SetDetails call. SaveTask stores it as the UTC
        /// completion time.
        /// </summary>
        public DateTime CompletedDate
        {
            get { return completedDate; }
            set
            {
                if (value != completedDate)
                {
                    completedDate = value;
                    OnPropertyChanged("CompletedDate");
                }
            }
        }

        private string dueDate;

        public string DueDate
        {
            get { return dueDate; }
            set
            {
                if (value != dueDate)
                {
                    dueDate = value;
                    OnPropertyChanged("DueDate");
                }
            }
        }

        private string status;

        public string Status {
            get { return status; }
            set {
                if (value != status)
                {
                  status = value;
                  OnPropertyChanged("Status");
                }
            }
        }

        private string title;

        public string Title
        {
            get { return title; }
            set
            {
                if (value != title)
                {
                    title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        /**
         * Default constructor.
         * 
         * @param task The task.
         * @param api The api.
         */
        public TaskDetailViewModel(Fenvirex.Api.Models.Task task, Fenvirex.Api.FenvirexApiClient api)
        {
            // API calls.
            this.api = api;

            // Stored hours are shown as minutes. For example, billable_hours "1.5" shows as "90",
            // and text that does not parse shows as empty.
            Name = task.task_name;
            DueDate = task.due_date;          
            Billable = ToMinutes(task.billable_hours);
            Actual = ToMinutes(task.actual_hours);
            Status = task.current_status;
            Description = task.description;

            this.task = task;
        }

        /// <summary>
        /// Hours text to whole minutes, e.g. "0.25" gives "15"; text that does not parse gives an
        /// empty string. Hours are stored with a dot (ToHours), so they are read invariantly.
        /// </summary>
        private string ToMinutes(string hoursText)
        {
            double hours;
            if (double.TryParse(hoursText, NumberStyles.Float, CultureInfo.InvariantCulture, out hours)) {
                double mins = hours * 60;
                return Math.Round(mins, 0).ToString(CultureInfo.InvariantCulture);
            }
            return "";
        }

        /// <summary>
        /// Converts minutes text to hours rounded to two places, written with a dot. For example,
        /// "20" gives "0.33", which ToMinutes reads back as 20. The minutes are parsed in the
        /// current culture, and unparsable text gives an empty string.
        /// </summary>
        private string ToHours(string minutesText)
        {
            double minutes;
            if (double.TryParse(minutesText, out minutes)) {
                double hours = minutes / 60;
                return Math.Round(hours, 2).ToString(CultureInfo.InvariantCulture);
            }
            return "";
        }

        /**
         * Set the details of the task.
         * 
         * @param actionButtonText The action button text.
         */
        public async void SetDetails(string actionButtonText, string title)
        {
            // LoadingRates turns on before the request and turns off after it, whether the request
            // succeeds or throws.
            LoadingRates = true;
            ActionButtonText = actionButtonText;
            Title = title;
            CompletedDate = DateTime.Now;

            try {
                // Assigning Rates also chooses SelectedRate based on the task's current rate.
                var response = await api.GetRateListAsync();

                Rates = response.rate_sheets;
            }
            catch (Exception ex) {
                // A failed request leaves no rates, and LoadingRates still clears.
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }

            LoadingRates = false;
        }

        /**
         * Save the task.
         * 
         * @return true if the task was saved without errors, false if it
         * failed.
         */
        public bool SaveTask()
        {
            // Values are copied onto the task object itself, so the task is changed even if the
            // save later fails.
            task.task_name = Name;
            task.actual_hours = ToHours(Actual);
            task.billable_hours = ToHours(Billable);
            task.current_status = Status;
            task.description = Description;
            task.rate = SelectedRate;
            // CompletedDate is converted to UTC and written in the sortable universal "u" pattern,
            // which ends in Z.
            task.completed_time_stamp = TimeZoneInfo.ConvertTimeToUtc(CompletedDate).ToString("u");
            // The status ends up Complete whatever the Status property held.
            task.current_status = "Complete";

            // An empty priority defaults to Normal, and an empty due date defaults to the
            // completion time.
            if (string.IsNullOrEmpty(task.priority)) {
                task.priority = "Normal";
            }

            if (string.IsNullOrEmpty(task.due_date)) {
                task.due_date = TimeZoneInfo.ConvertTimeToUtc(CompletedDate).ToString("u");
            }
            
            // A blocking call. Only a status of exactly "Success" counts as saved.
            var response = api.SaveTask(task);

            if (response.status == "Success") {
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Turns typed text into whole minutes as text. A trailing h means hours, commas count as
        /// dots, and other characters are dropped. For example, "1,5h" becomes "1.5h", then 1.5 ×
        /// 60 = 90, so the result is "90". "45" stays "45", "1.2.3" gives an empty string, and null
        /// or empty input is returned unchanged.
        /// </summary>
        public string ValidateTime(string input)
        { 
            if (string.IsNullOrEmpty(input)) {
                return input;
            }

            // Remove any invalid characters.
            string output = input.ToLower();
            output = Regex.Replace(output, "[^0-9h.,]", "");
            // Removes every h except one at the very end. For example, "2h30" becomes "230" and is
            // read as 230 minutes.
            output = Regex.Replace(output, "[hh](?!$)", "");

            output = output.Replace(',', '.');

            // Only one '.' allowed.
            
            int dotCount = output.Count(c => c == '.');
            // More than one dot cannot form a number, so the input is rejected with an empty
            // string.
            if (dotCount > 1) {
                return "";
            }

            bool hours = false;

            // Input with nothing usable left, such as "abc", is empty by now and is returned as
            // is.
            if (string.IsNullOrEmpty(output)) {
                return output;
            }
            else if (output.Last() == 'h') {
                // A lone "h" leaves an empty string here, which then fails to parse and gives an
                // empty result.
                output = output.Substring(0, output.Length - 1);
                hours = true;
            }

            double minutesOutput;
            // Commas are dots by now, so the number is read invariantly, whatever the culture.
            if (double.TryParse(output, NumberStyles.Float, CultureInfo.InvariantCulture, out minutesOutput)) {
                if (hours) {
                    minutesOutput = minutesOutput * 60;
                }
            }
            else {
                return "";
            }

            // Rounded to whole minutes. For example, "0.25h" gives 15, and "12.6" gives "13".
            return Math.Round(minutesOutput, 0).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The result is false only when Name is empty. CompletedDateInvalid is set here but does
        /// not change the return value.
        /// </summary>
        public bool ValidateDetails()
        {
            bool isValid = true;

            if (string.IsNullOrEmpty(Name)) {
                isValid = false;
                NameInvalid = true;
            } else {
                NameInvalid = false;
            }

            if (CompletedDate == null) {
                CompletedDateInvalid = true;
            }
            else {
                CompletedDateInvalid = false;
            }

            return isValid;
        }
    }
}
