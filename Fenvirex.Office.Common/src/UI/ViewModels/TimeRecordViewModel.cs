/*
 * Holds the display strings for one time record, all filled once by the constructor from a
 * dynamically typed record, since every setter is private. Each setter skips a value equal to the
 * current one and otherwise stores it and raises OnPropertyChanged with the property's name. The
 * two flags tell the view whether the optional activity and rate parts exist.
 */
using Fenvirex.Office.Common.Helpers;

namespace Fenvirex.Office.Common.UI.ViewModels
{
    public class TimeRecordViewModel : ViewModelBase
    {
        private string description;
        private string activity;
        private string start;
        private string actual;
        private string billable;
        private string rate;
        /// <summary>
        /// Both flags start false and are only set to true, when the record carries the matching
        /// nested object.
        /// </summary>
        private bool showRate;
        private bool showActivity;

        public string Description
        {
            get { return description; }
            private set
            {
                // The fields start null, so a null value from the record returns here and raises
                // no change notification.
                if (value == description) return;
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public string Activity
        {
            get { return activity; }
            private set
            {
                if (value == activity) return;
                activity = value;
                OnPropertyChanged(nameof(Activity));
            }
        }

        public string Start
        {
            get { return start; }
            private set
            {
                if (value == start) return;
                start = value;
                OnPropertyChanged(nameof(Start));
            }
        }

        public string Actual
        {
            get { return actual; }
            private set
            {
                if (value == actual) return;
                actual = value;
                OnPropertyChanged(nameof(Actual));
            }
        }

        public string Billable
        {
            get { return billable; }
            private set
            {
                if (value == billable) return;
                billable = value;
                OnPropertyChanged(nameof(Billable));
            }
        }

        public string Rate
        {
            get { return rate; }
            private set
            {
                if (value == rate) return;
                rate = value;
                OnPropertyChanged(nameof(Rate));
            }
        }

        public bool ShowRate
        {
            get { return showRate; }
            private set
            {
                if (value == showRate) return;
                showRate = value;
                OnPropertyChanged(nameof(ShowRate));
            }
        }

        public bool ShowActivity
        {
            get { return showActivity; }
            private set
            {
                if (value == showActivity) return;
                showActivity = value;
                OnPropertyChanged(nameof(ShowActivity));
            }
        }

        /// <summary>
        /// Members of the dynamic record are bound at run time, so a misnamed member or a wrongly
        /// typed value fails only when this constructor runs.
        /// </summary>
        public TimeRecordViewModel(dynamic record)
        {
            // The nested name is read only when activity is present, so a record without one
            // leaves Activity null and ShowActivity false instead of failing on a null member
            // access.
            if (record.activity != null)
            {
                ShowActivity = true;
                Activity = record.activity.name;
            }
            // Rate follows the same pattern as activity, so a record without a rate leaves Rate
            // null and ShowRate false.
            if (record.rate != null)
            {
                ShowRate = true;
                Rate = record.rate.name;
            }
            // Read under the names TimeRecords.CreateTimeRecordAsync writes; the record carries no start
            // of its own, so the time it was entered is shown.
            Description = record.description;
            Start = DateHelper.FormatDateTime(record.createdTimestamp);
            // The minute values are assigned to string properties as they stand, so the record must
            // supply them as strings or null.
            Actual = record.quantityActual;
            Billable = record.quantityBillable;
        }
    }
}
