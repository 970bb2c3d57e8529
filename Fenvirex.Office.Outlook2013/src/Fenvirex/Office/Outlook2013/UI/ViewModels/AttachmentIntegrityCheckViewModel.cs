/*
 * Holds the state of one attachment check run for its windows and passes itself to
 * MailHelper.AttachmentIntegrityCheck, so the check can report through UpdateState, AddMessage,
 * AddError and StoreResults. RunCheckAsync clears the previous run's results, awaits the check,
 * stores its outcome in Success and then raises CheckComplete. BuildReport turns the stored
 * results and errors into text, which SaveResults writes to a file the user picks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.UI.ViewModels;
using Fenvirex.Office.Outlook2013.Helpers;

namespace Fenvirex.Office.Outlook2013.UI.ViewModels
{
    /// <summary>
    /// The results of the attachment check for one folder: the emails checked, the ones whose
    /// attachments were uploaded, and the ones left for the user to file by hand.
    /// </summary>
    public class AttachmentIntegrityCheckFolderModel
    {
        public AttachmentIntegrityCheckFolderModel(string name)
        {
            // The three lists start empty and are only filled, never replaced, so BuildReport can
            // count them after the check.
            Name = name;
            Checked = new List<string>();
            Fixed = new List<string>();
            Manual = new List<string>();
        }

        public string Name { get; private set; }

        public List<string> Checked { get; private set; }

        public List<string> Fixed { get; private set; }

        public List<string> Manual { get; private set; }
    }

    /// <summary>
    /// Runs the attachment check over the stores' mail (MailHelper.AttachmentIntegrityCheck) and
    /// keeps its progress, messages and per-store results for the check and report windows.
    /// </summary>
    public class AttachmentIntegrityCheckViewModel : ViewModelBase
    {
        private readonly FenvirexApi api;

        public AttachmentIntegrityCheckViewModel(FenvirexApi api)
        {
            this.api = api;
            Messages = new ObservableCollection<string>();
            Errors = new ObservableCollection<string>();
            StoreResults = new Dictionary<string, List<AttachmentIntegrityCheckFolderModel>>();
        }

        public event EventHandler CheckComplete;

        public ObservableCollection<string> Messages { get; private set; }

        public ObservableCollection<string> Errors { get; private set; }

        /// <summary>
        /// Keyed by the name printed as each store's heading in the report, with that store's
        /// folder models in report order.
        /// </summary>
        public Dictionary<string, List<AttachmentIntegrityCheckFolderModel>> StoreResults { get; private set; }

        /// <summary>
        /// Set only by CancelCheck and cleared at the start of each run.
        /// </summary>
        public bool Cancelled { get; private set; }

        private bool success;
        public bool Success
        {
            get { return success; }
            set { if (value != success) { success = value; OnPropertyChanged("Success"); } }
        }

        private string state;
        public string State
        {
            get { return state; }
            set { if (value != state) { state = value; OnPropertyChanged("State"); } }
        }

        private string details;
        public string Details
        {
            get { return details; }
            set { if (value != details) { details = value; OnPropertyChanged("Details"); } }
        }

        public void AddMessage(string message)
        {
            ErrorHelper.LogMessage(message);
            Messages.Add(message);
        }

        /// <summary>
        /// Errors also go to Messages, so they show in the running log and again at the end of the
        /// report.
        /// </summary>
        public void AddError(string message)
        {
            ErrorHelper.LogMessage(message);
            Errors.Add(message);
            Messages.Add(message);
        }

        /// <summary>
        /// Shows what the check is doing; yields so the window can draw it between items.
        /// </summary>
        public async Task UpdateState(string state, string details = "")
        {
            State = state;
            Details = details;
            // Yielding returns control to the caller, giving the window a chance to redraw State
            // and Details before the check continues.
            await Task.Yield();
        }

        public void CancelCheck()
        {
            Cancelled = true;
        }

        public async Task RunCheckAsync()
        {
            // The previous run's results are cleared first, so a second run never mixes with the
            // first.
            Cancelled = false;
            Messages.Clear();
            Errors.Clear();
            StoreResults.Clear();

            Success = await MailHelper.AttachmentIntegrityCheck(this, api);

            // The event is raised whether or not the check succeeded, but an exception from the
            // check skips it. The handler is copied first so that an unsubscribe in between cannot
            // leave a null to call.
            var handler = CheckComplete;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The report of each store and folder as text.
        /// </summary>
        public string BuildReport()
        {
            var report = new StringBuilder();
            foreach (var store in StoreResults)
            {
                report.AppendLine(store.Key);
                foreach (var folder in store.Value)
                {
                    // For a folder named Inbox with 10 checked, 2 fixed and 1 left, the line reads
                    // "  Inbox: 10 checked, 2 fixed, 1 to file by hand", followed by that one
                    // email indented four spaces.
                    report.AppendLine("  " + folder.Name + ": " + folder.Checked.Count + " checked, " + folder.Fixed.Count + " fixed, " + folder.Manual.Count + " to file by hand");
                    foreach (var manual in folder.Manual)
                    {
                        report.AppendLine("    " + manual);
                    }
                }
            }
            foreach (var error in Errors)
            {
                report.AppendLine(error);
            }
            return report.ToString();
        }

        public void SaveResults()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { FileName = "AttachmentCheck.txt" };
            // ShowDialog returns a nullable bool, so only an explicit true writes; cancelling
            // writes nothing, and an existing file of that name is overwritten.
            if (dialog.ShowDialog() == true)
            {
                File.WriteAllText(dialog.FileName, BuildReport());
            }
        }
    }
}
