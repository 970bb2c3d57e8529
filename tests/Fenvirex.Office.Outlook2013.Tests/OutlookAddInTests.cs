/*
 * Tests the Outlook add-in through the Outlook helper, which loads it signed in or out against an
 * ApiServer. The helper exposes the ribbon's visibility flags, the task panel for a mail and a
 * Pump for dispatcher work. Tests check the ribbon at start and when an update is required, paging
 * and recovery in AssociateActionViewModel's action search, suggested actions for a draft's
 * recipient, and how MailWrapper derives a unique message id.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fenvirex.Office.Outlook2013.Helpers;
using Fenvirex.Office.Outlook2013.UI.ViewModels;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace Fenvirex.Office.Outlook2013.Tests
{
    /// <summary>The add-in's start and ribbon, the panel's search, and MailWrapper's message id.</summary>
    public class OutlookAddInTests
    {
        [Fact]
        public async Task StartShowsTheRibbonOfTheSignInAndUpdateState()
        {
            using (var outlook = new Outlook(signedIn: false))
            {
                Assert.Equal(new[] { true, false, false }, outlook.Ribbon.Take(3));
            }
            using (var outlook = new Outlook())
            {
                Assert.Equal(new[] { false, true, true, true, false }, outlook.Ribbon);
            }
            // The version file requires an update: once the panel has read it, only Update is offered.
            Outlook.Version = "9.0.0.0";
            using (var outlook = new Outlook())
            {
                await outlook.Panel(outlook.Sent("Contract"));
                Assert.Equal(new[] { false, false, true, false, true }, outlook.Ribbon);
            }
        }

        [Fact]
        public async Task PanelSearchPagesThroughActionsAndSuggestsThoseOfTheMailsParticipants()
        {
            using (var outlook = new Outlook())
            {
                var server = outlook.Server;
                // These 22 actions, plus one more matching action already on the server, give the
                // 23 results asserted below.
                for (int i = 0; i < 22; i++)
                    server.Add("actions", new { name = "Smith estate " + i, status = "Active" });
                var client = server.Add("participanttypes", new { name = "Client" });
                var type = server.Add("actiontypes", new { name = "Probate", primaryParticipantType = client });
                var action = server.Add("actions", new { name = "Brown purchase", status = "Active", isDeleted = "F", actionType = type });
                server.Add("actionparticipants", new { action, participantType = client, participant = server.Add("participants", new { displayName = "Bo Brown", email = "bo@brown.example" }) });

                var vm = new AssociateActionViewModel(outlook.Api);
                vm.SearchActions("smith");
                // The search runs on the dispatcher, so it is pumped until the first page arrives.
                Outlook.Pump(() => vm.Actions != null);
                Assert.Equal("20 of 23 results", vm.ResultCountText);
                // A first page of 20 out of 23 leaves three more, so MoreResults is set.
                Assert.True(vm.MoreResults);
                // A page that fails while the service is out of reach is asked for again later.
                server.Dispose();
                await vm.LoadMoreResultsAsync();
                Assert.Equal("20 of 23 results", vm.ResultCountText);
                server.Start();
                // The page that failed is fetched again. The last three actions are appended and
                // the results end.
                await vm.LoadMoreResultsAsync();
                Assert.Equal(23, vm.Actions.Count);
                Assert.False(vm.MoreResults);

                // The panel's suggestions for a draft to a participant: the action they take part in.
                var draft = outlook.App.NewMail();
                // The recipient is the Client participant of Brown purchase, and Client is the
                // primary type of that action's type.
                draft.To = "bo@brown.example";
                draft.Display();
                var panel = await outlook.Panel(draft);
                await panel.ShowSuggestedActions();
                Assert.Equal(new[] { "Brown purchase" }, panel.AssociateActionViewModel.Actions.Select(a => a.ActionName));
            }
        }

        [Fact]
        public void UniqueMessageIdIsTheInternetMessageIdElseAHashOfTheMail()
        {
            using (var outlook = new Outlook())
            {
                var mail = outlook.Sent("Contract");
                mail.PropertyAccessor.SetProperty(OutlookStandIn.StandInMailItem.PrInternetMessageId, "<abc@lee.example>");
                // The angle brackets around the stored id are dropped.
                Assert.Equal("abc@lee.example", new MailWrapper(mail).GetUniqueMessageId());
                // Without one, a hash of send time, sender, To and subject.
                mail.PropertyAccessor.SetProperty(OutlookStandIn.StandInMailItem.PrInternetMessageId, " ");
                var id = new MailWrapper(mail).GetUniqueMessageId();
                // The fallback is 64 uppercase hex digits, that is 32 bytes.
                Assert.Matches("^[0-9A-F]{64}$", id);
                mail.Subject = "Other";
                // The subject is part of the hash, so changing it changes the id.
                Assert.NotEqual(id, new MailWrapper(mail).GetUniqueMessageId());
            }
        }
    }
}
