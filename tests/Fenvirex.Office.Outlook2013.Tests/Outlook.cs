using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Fenvirex.Api.Rest.Core;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Outlook2013.Helpers;
using Fenvirex.Office.Outlook2013.UI.ViewModels;
using Fenvirex.Stubs;
using Microsoft.Office.Interop.Outlook;
using OutlookStandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Fenvirex.Office.Outlook2013.Tests
{
    /// <summary>
    /// The stand-in Outlook with the add-in loaded as VSTO loads it, against the service stand-in
    /// (a user of organisation o1 and an action), in a new ApplicationData per test.
    /// </summary>
    class Outlook : IDisposable
    {
        public readonly ApiServer Server = new ApiServer();
        /// <summary>The current and required version the add-in's version file names.</summary>
        public static string Version = "1.0.0.0";
        public readonly OutlookApplication App = new OutlookApplication("ann@lee.example");
        public readonly string ActionId;

        public Outlook(bool signedIn = true)
        {
            var appData = Path.Combine(Path.GetTempPath(), "fenvirex-outlook-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            // The add-in's user settings too (Mono keeps them under XDG_DATA_HOME), from their defaults.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", appData);
            Properties.Settings.Default.Reset();
            var participant = Server.Add("participants", new { displayName = "Ann Lee", email = "ann@lee.example" });
            var division = Server.Add("divisions", new { participant = Server.Add("participants", new { displayName = "Lee Legal" }) });
            Server.Add("users", new { orgKey = "o1", participant, division });
            ActionId = Server.Add("actions", new { name = "Smith v Jones", status = "Active" });
            // The add-in's version file, served as a document's content.
            var versionFile = Server.Add("actiondocuments", new { name = "versionInfo", extension = ".json" });
            Server.SetDocumentContent(versionFile, Encoding.UTF8.GetBytes("{\"currentVersion\":{\"number\":\"" + Version + "\"},\"requiredVersion\":{\"number\":\"" + Version + "\"}}"));
            Server.Start();
            Environment.SetEnvironmentVariable(VersionCheck.VersionUrlSetting, (string)Server.Find("actiondocuments", versionFile)["sharepointUrl"]);
            Environment.SetEnvironmentVariable(ApiClient.OAuthUrlSetting, Server.OAuthUrl);
            if (signedIn)
            {
                // The token a sign-in left in the add-in's token store.
                var issued = Server.IssueToken();
                var folder = Path.Combine(appData, "Fenvirex", "Api", "Rest", "<APPLICATION_ID>");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "token.json"), fastJSON.JSON.ToJSON(new ApiToken
                {
                    AccessToken = issued.AccessToken, RefreshToken = issued.RefreshToken, Expiry = issued.ExpiresIn,
                    Endpoint = issued.Endpoint, Issued = DateTime.Now, Valid = true
                }));
                // And the user it read from the service then.
                File.WriteAllText(Path.Combine(folder, "UserInfo"), fastJSON.JSON.ToJSON(new UserInfo("Lee Legal", "o1", "Ann Lee", participant)));
            }

            // One add-in per process in Outlook: the Globals of an earlier test's add-in go.
            foreach (var field in typeof(Globals).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                field.SetValue(null, null);
            App.LoadAddIn(typeof(ThisAddIn));
        }

        /// <summary>Which of the ribbon's sign-in, assign and settings groups, and settings and update buttons show.</summary>
        public bool[] Ribbon
        {
            get
            {
                var r = Globals.Ribbons.FenvirexRibbon;
                return new[] { r.groupAuth.Visible, r.groupAssign.Visible, r.groupSettings.Visible, r.buttonSettings.Visible, r.buttonUpdate.Visible };
            }
        }

        public FenvirexApi Api { get { return Globals.ThisAddIn.LayoutViewModelFactory.Api; } }

        /// <summary>The add-in's panel shown for a mail, as its form region builds it.</summary>
        public async Task<LayoutViewModel> Panel(MailItem mail)
        {
            // Outlook's UI thread has a synchronization context: the add-in's awaits resume on it.
            System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Threading.SynchronizationContext());
            var panel = Globals.ThisAddIn.LayoutViewModelFactory.BuildLayout();
            await panel.Initialize(new MailWrapper(mail));
            return panel;
        }

        /// <summary>Picks the action in the panel's list, as the user does, and waits for the link.</summary>
        public async Task Link(LayoutViewModel panel)
        {
            var listed = await Api.Resources.Actions.Search("Smith", 1, System.Threading.CancellationToken.None);
            var action = listed.Item2.Resources.First(a => a.id.ToString() == ActionId);
            panel.AssociateActionViewModel.LinkAction(new Common.UI.ViewModels.ActionListViewModel(action));
            await Until(() => !panel.AssociateActionViewModel.Linking);
        }

        /// <summary>Waits for work the add-in started without awaiting it.</summary>
        public static async Task Until(Func<bool> done)
        {
            for (var end = DateTime.Now.AddSeconds(20); !done() && DateTime.Now < end;)
                await Task.Delay(50);
        }

        /// <summary>Runs the dispatcher (the searches run on it after a pause in typing) until done.</summary>
        public static void Pump(Func<bool> done)
        {
            var frame = new System.Windows.Threading.DispatcherFrame();
            var end = DateTime.Now.AddSeconds(20);
            new System.Windows.Threading.DispatcherTimer(TimeSpan.FromMilliseconds(50), System.Windows.Threading.DispatcherPriority.Normal,
                (s, e) => frame.Continue = !done() && DateTime.Now < end, System.Windows.Threading.Dispatcher.CurrentDispatcher).Start();
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }

        /// <summary>A mail sent from Outlook before the add-in knew of it.</summary>
        public StandInMailItem Sent(string subject, params string[] attachments)
        {
            var mail = App.NewMail();
            mail.To = "client@example.com";
            mail.Subject = subject;
            mail.Body = "Body of " + subject;
            foreach (var path in attachments)
                mail.Attachments.Add(path, OlAttachmentType.olByValue, 1, Path.GetFileName(path));
            mail.Send();
            return mail;
        }

        public void Dispose()
        {
            App.Quit();
            Server.Dispose();
            Version = "1.0.0.0";
        }
    }
}
