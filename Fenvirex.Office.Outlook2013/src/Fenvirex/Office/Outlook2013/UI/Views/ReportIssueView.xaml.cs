/*
 * Gathers the form's subject and description with environment details, saves those details as a
 * JSON temp file and writes them into a mail body. It then closes the window and opens an outgoing
 * support mail with the files attached. Log zipping depends on the logger being present. Any
 * exception during the whole sequence is only logged.
 */
using System;
using System.Linq;
using System.Windows;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Outlook2013.Helpers;
using fastJSON;

namespace Fenvirex.Office.Outlook2013.UI.Views
{
    public partial class ReportIssueView
    {
        private readonly FenvirexApi api;

        public ReportIssueView(FenvirexApi api)
        {
            InitializeComponent();
            this.api = api;
        }

        private void SubmitClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string subject = TextBoxSubject.Text;
                string message = TextBoxDescription.Text;
                DateTime now = DateTime.Now;
                string apiEndpoint = api.ApiEndpoint();
                UserInfo userInfo = api.CurrentUser;
                bool useUtbms = api.UseUtbms;
                string plugin = AssemblyHelper.GetVersion();
                string applicationName = $"{Globals.ThisAddIn.Application.Name} {Globals.ThisAddIn.Application.Version}";
                // Appends the bitness to the OS description, for example the OS version string
                // followed by " 64bit" on a 64-bit system.
                string operatingSystem = $"{Environment.OSVersion}{(Environment.Is64BitOperatingSystem ? " 64bit" : " 32bit")}";
                // The anonymous type takes its property names from the local variables, so the
                // JSON keys are subject, message, now and so on.
                string jsonData = JSON.ToJSON(new
                {
                    subject,
                    message,
                    now,
                    apiEndpoint,
                    userInfo,
                    useUtbms,
                    plugin,
                    applicationName,
                    operatingSystem
                });

                string eol = Environment.NewLine;
                string reportSubject = $"Office Plugin Issue: {subject}";
                // A null CurrentUser leaves the Org key line blank rather than throwing.
                string body =
                    $"{message + eol + eol}System Info{eol}Org key: {api.CurrentUser?.OrgKey}{eol}Plugin: {plugin}{eol}Application: {applicationName}{eol}Operating system: {operatingSystem}";

                // The logs are zipped only where Trace is on, which makes the logger; 7 is passed
                // straight to ZipLogs, which defines its meaning.
                string logsZip = Globals.ThisAddIn.Logger?.ZipLogs(7);
                string dataFile = FileHelper.CreateTempFile("data.json", jsonData);

                Close();

                // The null filter drops the logs zip when no logger exists, so only existing files
                // are attached.
                MailHelper.CreateMail("support@helpdesk.example;", reportSubject, body, new[] { logsZip, dataFile }.Where(a => a != null).ToArray());
            }
            catch (Exception ex)
            {
                // Exceptions from any step above, including mail creation after the window is
                // closed, are caught here and passed to ErrorHelper with a context string, and are
                // not rethrown.
                ErrorHelper.LogException(ex, "ReportIssueView.SubmitClick error reporting issue");
            }
        }

        private void CancelClick(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
