/*
 * Drives the mail panel through the Outlook test helper. Each test builds mails, seeds records on
 * the in-memory server with Server.Add, and opens the panel for a mail with Panel. It then asserts
 * on the panel's flags, the server's collections and request log, and the mail's own user
 * properties. Link and DissociateEmail act on a panel that Panel has already loaded, so every test
 * awaits Panel before acting. Each test works inside one helper and disposes it at the end of its
 * using block.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Fenvirex.Office.Outlook2013.Helpers;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace Fenvirex.Office.Outlook2013.Tests
{
    /// <summary>The panel beside a mail, as its form region builds it, and the send handler.</summary>
    public class OutlookPanelTests
    {
        [Fact]
        public async Task PanelShowsTheActionOfAFiledMailAndOffersTheSearchOtherwise()
        {
            using (var outlook = new Outlook())
            {
                var filed = outlook.Sent("Contract");
                // The server record is keyed by the same unique message id the add-in computes
                // from the mail, so the panel can find that the mail is already filed. The
                // association then ties that record to the helper's action.
                var email = outlook.Server.Add("emails", new { uniqueMessageId = new MailWrapper(filed).GetUniqueMessageId(), externalReference = "done" });
                outlook.Server.Add("emailassociations", new { email, action = outlook.ActionId });
                var panel = await outlook.Panel(filed);
                Assert.True(panel.Associated);
                Assert.Equal("Smith v Jones", panel.ActionViewModel.ActionName);

                // A second sent mail that has no server record leaves the panel unassociated, and
                // Reload stays false.
                panel = await outlook.Panel(outlook.Sent("Invoice"));
                Assert.False(panel.Associated);
                Assert.False(panel.Reload);
            }
        }

        [Fact]
        public async Task LinkingASentMailUploadsItWithItsAttachmentsAndFilesIt()
        {
            using (var outlook = new Outlook())
            {
                // Six MiB of random bytes from a fixed seed give the same attachment on every run,
                // and its upload is split in two, as the log check below counts.
                var bytes = new byte[6 * 1024 * 1024];
                new Random(1).NextBytes(bytes);
                var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
                File.WriteAllBytes(path, bytes);
                var mail = outlook.Sent("Contract", path);
                var panel = await outlook.Panel(mail);

                await outlook.Link(panel);

                Assert.True(panel.Associated);
                var email = outlook.Server.All("emails").Single();
                Assert.Equal(new MailWrapper(mail).GetUniqueMessageId(), (string)email["uniqueMessageId"]);
                Assert.Equal("Fenvirex.Office.Outlook2013/2.0.9.7", (string)email["externalReference"]);
                Assert.Equal(outlook.ActionId, (string)outlook.Server.All("emailassociations").Single()["links"]["action"]);
                Assert.Equal((string)email["id"], (string)outlook.Server.All("emailattachments").Single()["links"]["email"]);
                // In two parts, the second naming the file the first one created.
                var parts = outlook.Server.Log.Where(l => l.StartsWith("POST /api/files?")).ToList();
                Assert.Equal(2, parts.Count);
                // The identifier of the second part is read from its query. IndexOf finds
                // "identifier=", and adding its 11 characters skips to the value. The file the
                // server holds under that identifier must equal the whole attachment.
                Assert.Equal(bytes, outlook.Server.FileBytes(parts[1].Substring(parts[1].IndexOf("identifier=") + 11)));
                // Linking also writes the action id into a user property of the mail itself.
                Assert.Equal(outlook.ActionId, MailHelper.GetMailProperty("Assigned (Fenvirex)", mail));
            }
        }

        [Fact]
        public async Task DissociatingDeletesTheAssociationAndTheMailsLink()
        {
            using (var outlook = new Outlook())
            {
                var mail = outlook.Sent("Contract");
                var panel = await outlook.Panel(mail);
                await outlook.Link(panel);
                // This property is added after the link's properties, so it sits behind them. It
                // must be the only one left, at index 1 of the 1-based collection, once they are
                // removed.
                mail.UserProperties.Add("Keep", OlUserPropertyType.olText);

                await panel.DissociateEmail();

                Assert.Empty(outlook.Server.All("emailassociations"));
                // Every property of the link goes (those in first places too), the others stay.
                Assert.Equal("Keep", mail.UserProperties[1].Name);
                Assert.Equal(1, mail.UserProperties.Count);
                Assert.False(panel.Associated);
            }
        }

        [Fact]
        public async Task DraftLinkedInThePanelIsUploadedAsItIsSentWithItsSubjectTagged()
        {
            using (var outlook = new Outlook())
            {
                // A static setting, turned on so that the draft's subject gets tagged when it is
                // sent.
                Properties.Settings.Default.TagOutgoingEmails = true;
                var draft = outlook.App.NewMail();
                draft.To = "client@example.com";
                draft.Subject = "Signed contract";
                // The draft is displayed before its panel is built, as a draft the user opened
                // would be.
                draft.Display();
                var panel = await outlook.Panel(draft);
                await outlook.Link(panel);
                // Only tagged (the panel shows the tag's action) until it is sent.
                Assert.True(panel.Associated);
                Assert.Equal(outlook.ActionId, MailHelper.GetMailProperty("ActionId", draft));
                Assert.Empty(outlook.Server.All("emails"));

                // Starting one second early gives slack at the lower end of the range checked
                // below.
                var sending = DateTime.UtcNow.AddSeconds(-1);
                draft.Send();
                // Sending uploads in the background, so the test polls until the PUT of the email
                // record shows in the server log.
                await Outlook.Until(() => outlook.Server.Log.Any(l => l.StartsWith("PUT /api/emails/")));

                var email = outlook.Server.All("emails").Single();
                // The stored subject is the draft's subject followed by the tag built from the
                // action id.
                Assert.Equal("Signed contract id=o1:a" + outlook.ActionId, (string)email["subject"]);
                Assert.InRange(DateTime.Parse((string)email["sentTimestamp"]).ToUniversalTime(), sending, DateTime.UtcNow);
                Assert.Equal(outlook.ActionId, (string)outlook.Server.All("emailassociations").Single()["links"]["action"]);
            }
        }

        [Fact]
        public async Task DocumentPickedInThePanelIsAttachedToTheDraft()
        {
            using (var outlook = new Outlook())
            {
                // A file already held by the server, which the draft gets as an attachment once it
                // is picked.
                var file = outlook.Server.AddFile("terms.pdf", Encoding.UTF8.GetBytes("terms"));
                var draft = outlook.App.NewMail();
                draft.Display();
                var panel = await outlook.Panel(draft);
                await outlook.Link(panel);

                // What the document explorer hands the panel's documents view once one is picked.
                var documents = panel.ActionViewModel.AttachmentViewModel;
                // The handler is non-public, so reflection calls it directly with the picked
                // document's details.
                documents.GetType().GetMethod("OpenFromFenvirex", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(documents, new object[] { "d1", null, file, "terms.pdf" });
                // Attaching runs asynchronously, so the test waits until the draft has an
                // attachment.
                await Outlook.Until(() => draft.Attachments.Count > 0);

                var saved = Path.GetTempFileName();
                // Outlook attachment collections start at index 1. Saving the attachment to a
                // temporary file lets the test read back its downloaded content.
                draft.Attachments[1].SaveAsFile(saved);
                Assert.Equal(new[] { "terms.pdf", "terms" }, new[] { draft.Attachments[1].FileName, File.ReadAllText(saved) });
            }
        }
    }
}
