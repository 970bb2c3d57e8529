/*
 * Exercises the add-in's view models by calling the same methods their views call, then reading
 * results back from the in-memory server and the mails. ActionOf builds an action view model from
 * the add-in's layout factory and points it at the helper's action. The tests then switch its
 * sub-views (parties, attachments, file notes, time records, tasks) and check the sub view model
 * each one installs. For the attachment check, SentIn2015 makes the Outlook mails and Filed makes
 * server email records that describe the same mails by subject, addresses, direction and send
 * time. Every test runs inside one Outlook helper, disposed at its end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fenvirex.Office.Common.UI.ViewModels;
using Fenvirex.Office.Common.UI.ViewModels.ActionExplorer;
using Fenvirex.Office.Outlook2013.Helpers;
using Fenvirex.Office.Outlook2013.UI.ViewModels;
using OutlookStandIn;
using Xunit;

namespace Fenvirex.Office.Outlook2013.Tests
{
    /// <summary>
    /// The view models of the add-in's windows and panel, driven as their views' handlers drive
    /// them (the windows are WPF, which Mono lacks).
    /// </summary>
    public class OutlookViewModelTests
    {
        /// <summary>
        /// Each file gets its own new folder named by a GUID, so two attachments can share a file
        /// name and still be distinct files. The file keeps the given name, which becomes the
        /// attachment's name.
        /// </summary>
        static string TempFile(string name, string text)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Built through the factory, so the view model is wired the way the panel wires it. When
        /// emailId is given, it is the filed email whose attachments the view lists.
        /// </summary>
        static ActionViewModel ActionOf(Outlook outlook, string emailId = null)
        {
            var vm = Globals.ThisAddIn.LayoutViewModelFactory.BuildLayout().ActionViewModel;
            vm.SetInitialDetails(outlook.ActionId, null, emailId, "Smith v Jones", false);
            return vm;
        }

        [Fact]
        public async Task AssignEmailsUploadsEachSelectedMailToThePickedActionAndRetriesACancelledOne()
        {
            using (var outlook = new Outlook())
            {
                var first = outlook.Sent("Contract");
                var second = outlook.Sent("Invoice");
                // The mails to upload come from this explorer selection, since the list passed to
                // the view model below is empty.
                outlook.App.Explorer.Selected.AddRange(new object[] { first, second });

                var vm = new MultiAssociateActionViewModel(outlook.Api, new ActionExplorerViewModel(outlook.Api), new List<MailWrapper>());
                vm.ActionExplorerViewModel.SearchActions("smith");
                // Searching is asynchronous, so Pump keeps pending work running until the explorer
                // shows a result.
                Outlook.Pump(() => vm.ActionExplorerViewModel.CurrentItem != null);
                // Picking the single action found makes it the target of the upload.
                vm.ActionExplorerViewModel.SelectItem(vm.ActionExplorerViewModel.CurrentItem.Contents.Single());
                // Cancel pressed while the first mail uploads: the second is left cancelled.
                vm.PropertyChanged += (s, e) => { if (vm.UploadProgress == "1 / 2") vm.CancelUpload(); };

                await vm.AssignEmails();

                // At the end, progress reads "Cancelled", and the statuses keep the selection's
                // order: the first mail succeeded and the second was cancelled.
                Assert.Equal("Cancelled", vm.UploadProgress);
                Assert.Equal(new[] { "Success", "Cancelled" }, vm.UploadViewModels.Select(u => u.Status));
                Assert.False(vm.Success);
                // Retrying the one failed upload completes the batch, so Success turns true.
                await vm.FailedUploads.Single().Retry();
                Assert.True(vm.Success);

                var server = outlook.Server;
                // Both emails end up on the server in selection order, and every association
                // points at the picked action.
                Assert.Equal(new[] { "Contract", "Invoice" }, server.All("emails").Select(e => (string)e["subject"]));
                Assert.All(server.All("emailassociations"), a => Assert.Equal(outlook.ActionId, (string)a["links"]["action"]));
                // The retried mail carries the action id in its user property, just as a mail
                // filed in one pass does.
                Assert.Equal(outlook.ActionId, MailHelper.GetMailProperty("Assigned (Fenvirex)", second));
            }
        }

        [Fact]
        public async Task SettingsShowTheUserRefreshTheirDetailsAndDeauthorize()
        {
            using (var outlook = new Outlook())
            {
                var factory = Globals.ThisAddIn.LayoutViewModelFactory;
                // A panel is opened first so the test can later see the sign-out reach it.
                var panel = await outlook.Panel(outlook.Sent("Contract"));
                // Built from the factory's own API client and config, so the sign-in state it
                // changes is the one that the ribbon and the panel share.
                var vm = new SettingsViewModel(factory.Api, factory.Config);
                vm.LoadDetails();
                // LoadDetails fills the user and organisation names from the signed-in session.
                Assert.Equal(new[] { "Ann Lee", "Lee Legal" }, new[] { vm.UserName, vm.OrgName });

                // The name changed on the service since sign-in: Reload reads it again.
                var participant = factory.Api.CurrentUser.UserId;
                outlook.Server.Set("participants", participant, new { displayName = "Ann Lee-Smith" });
                await vm.RefreshLoginDetails();
                Assert.Equal("Ann Lee-Smith", vm.UserName);

                var closed = false;
                vm.Close += () => closed = true;
                await vm.Deauthorize();
                Assert.True(closed);
                Assert.False(factory.Api.Authorized);
                // Signing out reaches the ribbon and an open panel.
                Assert.Equal(new[] { true, false }, outlook.Ribbon.Take(2));
                // The panel learns of the sign-out asynchronously, so the test waits for its flag
                // to clear.
                await Outlook.Until(() => !panel.Authorized);
                Assert.False(panel.Authorized);
            }
        }

        [Fact]
        public async Task PanelActionListsItsPartiesAttachmentsFileNotesAndTimeRecords()
        {
            using (var outlook = new Outlook())
            {
                var server = outlook.Server;
                // Seeds the action with one party whose phone fields are empty, and an email
                // record with one 2500-byte attachment. The view model is then pointed at that
                // email.
                var client = server.Add("participanttypes", new { name = "Client" });
                var bo = server.Add("participants", new { displayName = "Bo Brown", email = "bo@brown.example", phone1Country = "", phone1Area = "", phone1Number = "", phone1Label = "" });
                server.Add("actionparticipants", new { action = outlook.ActionId, participant = bo, participantType = client });
                var emailId = server.Add("emails", new { subject = "Contract" });
                server.Add("emailattachments", new { email = emailId, displayName = "terms.pdf", file = server.AddFile("terms.pdf", new byte[2500]) });
                var vm = ActionOf(outlook, emailId);

                // Parties: listed, and a mail to the chosen ones.
                await vm.ShowParticipants();
                var parties = (ParticipantListViewModel)vm.ActiveSubViewModel;
                Assert.Equal("Bo Brown", parties.Participants.Single().ParticipantName);
                // Emailing the listed parties opens a new mail in an inspector, addressed to them.
                parties.EmailParticipants(parties.Participants);
                Assert.Equal("bo@brown.example", ((StandInMailItem)((StandInInspector)outlook.App.ActiveWindowObject).CurrentItem).To);

                // Attachments of the filed mail.
                await vm.ShowAttachments();
                // The size is shown in kB, so 2500 bytes reads as "2kB".
                Assert.Equal(new[] { "terms.pdf", "2kB" }, vm.AttachmentViewModel.Attachments.Select(a => new[] { a.AttachmentName, a.FileSize }).Single());

                // File notes and time records of the panel's action.
                server.Add("filenotes", new { text = "Opened", action = outlook.ActionId, source = "User" });
                // The note is added after the view model exists, so ShowFileNotes has to read the
                // server afresh to list it.
                await vm.ShowFileNotes();
                Assert.Equal("Opened", ((FileNoteListViewModel)vm.ActiveSubViewModel).FileNotes.Single().Text);
                await vm.ShowTimeRecords();
                var records = (RecordsViewModel)vm.ActiveSubViewModel;
                // CreateRecord starts a blank record; with Actual set to 90, saving stores it
                // against the panel's action.
                await records.CreateRecord();
                records.Actual = "90";
                Assert.True(await records.SaveRecord());
                Assert.Equal(outlook.ActionId, (string)server.All("timerecords").Single()["links"]["action"]);
            }
        }

        /// <summary>A sent mail of the check's period (end of 2015).</summary>
        static StandInMailItem SentIn2015(Outlook outlook, string subject, params string[] attachments)
        {
            // SentOn and ReceivedTime get the same fixed time, which Filed copies into the email
            // record as UTC.
            var mail = outlook.Sent(subject, attachments);
            mail.SentOn = mail.ReceivedTime = new DateTime(2015, 10, 1, 10, 0, 0);
            return mail;
        }

        /// <summary>
        /// Files an outgoing email record from the mail's subject and send time, created by the
        /// current user. The send time is converted to UTC in the universal sortable format.
        /// Returns the new record's id.
        /// </summary>
        static string Filed(Outlook outlook, StandInMailItem mail)
        {
            return outlook.Server.Add("emails", new
            {
                subject = mail.Subject, from = "ann@lee.example", to = "\"client@example.com\" <client@example.com>", direction = "O",
                sentTimestamp = TimeZoneInfo.ConvertTimeToUtc(mail.SentOn).ToString("u"), createdBy = outlook.Api.CurrentUser.UserId
            });
        }

        [Fact]
        public async Task AttachmentCheckUploadsTheMissingAttachmentsAndRecordsEachFolder()
        {
            using (var outlook = new Outlook())
            {
                var server = outlook.Server;
                var mail = SentIn2015(outlook, "Contract", TempFile("terms.pdf", "terms"), TempFile("plan.txt", "plan"));
                var emailId = Filed(outlook, mail);
                // The first attachment reached the service when the mail was filed; the second did not.
                server.Add("emailattachments", new { email = emailId, displayName = "terms.pdf", oldNfsPath = "AttachmentIndex1" });
                // Two filed emails match this sent mail: it is left to the user.
                var twice = SentIn2015(outlook, "Twice", TempFile("a.txt", "a"));
                // Filing the same mail twice leaves two matching records. The check then cannot
                // choose between them and lists the mail for manual handling.
                Filed(outlook, twice);
                Filed(outlook, twice);
                // A mail in the inbox filed to the action, none of whose attachments reached the service.
                var inbox = outlook.App.Receive("bo@brown.example", "Plans", "See plans", new DateTime(2015, 11, 2));
                // One attachment, added by value at position 1.
                inbox.Attachments.Add(TempFile("plans.txt", "plans"), Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue, 1, "plans.txt");
                var inboxId = server.Add("emails", new { subject = "Plans", createdBy = outlook.Api.CurrentUser.UserId });
                server.Add("emailassociations", new { email = inboxId, action = outlook.ActionId });
                // The mail's user properties name its email record and action, the way an inbox
                // mail filed to the action carries them.
                inbox.UserProperties.Add("FenviRexEmailId", Microsoft.Office.Interop.Outlook.OlUserPropertyType.olText).Value = inboxId;
                inbox.UserProperties.Add("ActionId", Microsoft.Office.Interop.Outlook.OlUserPropertyType.olText).Value = outlook.ActionId;
                // CheckComplete is raised once the check ends, and the test records that it was.
                var vm = new AttachmentIntegrityCheckViewModel(outlook.Api);
                var completed = false;
                vm.CheckComplete += (s, e) => completed = true;

                await vm.RunCheckAsync();

                // The check's messages are passed as the failure text, so a failed check shows
                // why.
                Assert.True(completed && vm.Success, string.Join("\n", vm.Messages));
                // One store is checked, and its value holds one result per folder.
                var folders = vm.StoreResults.Single().Value;
                var sent = folders.Single(f => f.Name.StartsWith("Outgoing "));
                Assert.Equal(3, sent.Checked.Count);
                Assert.Equal(new[] { emailId }, sent.Fixed);
                Assert.Contains("Subject: Twice", sent.Manual.Single());
                // Several results may carry the inbox's path, so the one that fixed something is
                // taken.
                Assert.Equal(new[] { inboxId }, folders.Single(f => f.Name == outlook.App.DefaultStore.Inbox.FolderPath && f.Fixed.Any()).Fixed);
                // The first attachment record is the one seeded above, so it is skipped. Each new
                // record joins its email id, name, oldNfsPath and size in bytes, for example 4 for
                // "plan" and 5 for "plans".
                Assert.Equal(new[] { emailId + " plan.txt AttachmentIndex2 4", inboxId + " plans.txt AttachmentIndex1 5" },
                    server.All("emailattachments").Skip(1).Select(a => a["links"]["email"] + " " + a["displayName"] + " " + a["oldNfsPath"] + " " + a["attachmentSize"]));
            }
        }

        [Fact]
        public async Task PanelTasksAreCreatedAndCompletedInTheTaskWindowWithTimesInMinutes()
        {
            using (var outlook = new Outlook())
            {
                // The one active rate, which a new task preselects.
                var rate = outlook.Server.Add("rates", new { name = "Partner", rate = "300", includesTax = "F", isActive = "T" });
                var vm = ActionOf(outlook);
                await vm.ShowTasks();
                TaskDetailViewModel form = null;
                // The task window opens through this event, and the test keeps the view model it
                // is handed.
                vm.OpenTaskForm += t => form = t;
                var tasks = (TaskListViewModel)vm.ActiveSubViewModel;

                Assert.Empty(tasks.Tasks);
                await tasks.NewTask();
                Assert.Equal("Partner", form.SelectedRate.Name);
                // "1,5h" and "1.5H" are hours; a bare number is minutes; two decimal points or no
                // digits make nothing.
                Assert.Equal(new[] { "90", "90", "45", "", "", null }, new[] { "1,5h", "1.5H", "45 min", "1.5.2", "h", null }.Select(form.ValidateTime));
                // Name is still empty, so validation fails and flags the name.
                Assert.False(form.ValidateDetails());
                Assert.True(form.NameInvalid);
                form.Name = "Review";
                // Actual is 30 minutes; Billable is left unset and is saved as 0.
                form.Actual = "30";
                Assert.True(await form.SaveTask());
                var saved = outlook.Server.All("tasks").Single();
                Assert.Equal(new[] { "Not Started", "30", "0", outlook.ActionId, rate }, new[] { (string)saved["status"], (string)saved["quantityActual"], (string)saved["quantityBillable"], (string)saved["links"]["action"], (string)saved["links"]["rate"] });

                // Edited from the list: the task window completes it.
                await tasks.EditTask(tasks.Tasks.Single());
                Assert.Equal("Complete Task", form.Title);
                Assert.Equal("30", form.Actual);
                // ValidateTime turns "1h" into "60", the minutes stored as billable.
                form.Billable = form.ValidateTime("1h");
                Assert.True(await form.SaveTask());
                saved = outlook.Server.All("tasks").Single();
                Assert.Equal(new[] { "Complete", "60", outlook.ActionId }, new[] { (string)saved["status"], (string)saved["quantityBillable"], (string)saved["links"]["action"] });
                // Completing sets a completion time on the record, and the list shows the new
                // status.
                Assert.NotNull((string)saved["completedTimestamp"]);
                Assert.Equal("Complete", tasks.Tasks.Single().Status);
            }
        }
    }
}
