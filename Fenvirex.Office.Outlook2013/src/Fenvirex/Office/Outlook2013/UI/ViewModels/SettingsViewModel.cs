using System.Threading.Tasks;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.UI.ViewModels;
using Fenvirex.Office.Outlook2013.UI.Views;

namespace Fenvirex.Office.Outlook2013.UI.ViewModels
{
    /// <summary>
    /// The settings window: who is signed in to which organisation, the add-in's options, and
    /// the support tasks (logs, issue report, sign out).
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        private readonly FenvirexApi api;
        private readonly Configuration config;

        public delegate void CloseEventHandler();
        public event CloseEventHandler Close;

        private string userName;
        public string UserName
        {
            get { return userName; }
            set { if (value != userName) { userName = value; OnPropertyChanged("UserName"); } }
        }

        private string orgName;
        public string OrgName
        {
            get { return orgName; }
            set { if (value != orgName) { orgName = value; OnPropertyChanged("OrgName"); } }
        }

        public bool Trace
        {
            get { return config.Trace; }
            set { config.Trace = value; OnPropertyChanged("Trace"); }
        }

        public bool AutoAssignEmails
        {
            get { return config.AutoAssignEmails; }
            set { config.AutoAssignEmails = value; OnPropertyChanged("AutoAssignEmails"); }
        }

        public bool TagOutgoingEmails
        {
            get { return config.TagOutgoingEmails; }
            set { config.TagOutgoingEmails = value; OnPropertyChanged("TagOutgoingEmails"); }
        }

        public SettingsViewModel(FenvirexApi api, Configuration config)
        {
            this.api = api;
            this.config = config;
        }

        public void LoadDetails()
        {
            var user = api.CurrentUser;
            UserName = user.UserName;
            OrgName = user.OrgName;
        }

        /// <summary>
        /// Signs out; the window closes since there is nothing left to show.
        /// </summary>
        public async Task Deauthorize()
        {
            ErrorHelper.LogMessage("SettingsViewModel.Deauthorize");
            await api.ResetAuth();
            OnClose();
        }

        /// <summary>
        /// Saves the add-in's trace logs. The add-in has a logger only when it started with Trace
        /// on; without one no log was written, so there is nothing to save.
        /// </summary>
        public void SaveLogs()
        {
            var logger = Globals.ThisAddIn.Logger;
            if (logger != null)
            {
                logger.SaveLogs();
            }
        }

        /// <summary>
        /// Reads the user and organisation from the service again.
        /// </summary>
        public async Task RefreshLoginDetails()
        {
            await api.UpdateSettings();
            LoadDetails();
        }

        public void ReportIssue()
        {
            new ReportIssueView(api).ShowDialog();
        }

        private void OnClose()
        {
            var handler = Close;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
