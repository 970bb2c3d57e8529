using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Fenvirex.Office.Outlook2013.Helpers;
using Fenvirex.Office.Outlook2013.UI.ViewModels;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace Fenvirex.Office.Outlook2013.Tests
{
    /// <summary>
    /// The add-in as its start joins it in the stand-in Outlook: its start, the panel's search,
    /// and the rules of MailWrapper the panel's jobs rest on.
    /// </summary>
    public class OutlookAddInTests
    {
        [Fact]
        public void StartShowsTheRibbonOfTheSignInStateAndHandlesSending()
        {
            using (var outlook = new Outlook(signedIn: false))
            {
                var ribbon = outlook.Ribbon;
                Assert.Equal(new[] { true, false, false }, new[] { ribbon.groupAuth.Visible, ribbon.groupAssign.Visible, ribbon.groupSettings.Visible });
                Assert.True(outlook.App.HandlesItemSend);
            }
            using (var outlook = new Outlook())
            {
                var ribbon = outlook.Ribbon;
                Assert.Equal(new[] { false, true, true, true, false }, new[] { ribbon.groupAuth.Visible, ribbon.groupAssign.Visible, ribbon.groupSettings.Visible, ribbon.buttonSettings.Visible, ribbon.buttonUpdate.Visible });
            }
        }

        [Fact]
        public async Task PanelSearchPagesThroughActionsAndSuggestsThoseOfTheMailsParticipants()
        {
            using (var outlook = new Outlook())
            {
                var server = outlook.Server;
                for (int i = 0; i < 22; i++)
                    server.Add("actions", new { name = "Smith estate " + i, status = "Active" });
                var client = server.Add("participanttypes", new { name = "Client" });
                var type = server.Add("actiontypes", new { name = "Probate", primaryParticipantType = client });
                var action = server.Add("actions", new { name = "Brown purchase", status = "Active", isDeleted = "F", actionType = type });
                server.Add("actionparticipants", new { action, participantType = client, participant = server.Add("participants", new { displayName = "Bo Brown", email = "bo@brown.example" }) });

                // The panel's search box: the search runs on the dispatcher after a pause in typing.
                var vm = new AssociateActionViewModel(outlook.Api);
                vm.SearchActions("smith");
                var frame = new DispatcherFrame();
                var end = DateTime.Now.AddSeconds(20);
                new DispatcherTimer(TimeSpan.FromMilliseconds(50), DispatcherPriority.Normal, (s, e) => frame.Continue = vm.Actions == null && DateTime.Now < end, Dispatcher.CurrentDispatcher).Start();
                Dispatcher.PushFrame(frame);
                Assert.Equal("20 of 23 results", vm.ResultCountText);
                Assert.True(vm.MoreResults);
                await vm.LoadMoreResultsAsync();
                Assert.Equal(23, vm.Actions.Count);
                Assert.False(vm.MoreResults);

                // Suggested actions of a draft: its sender and recipients, as the panel passes them.
                await vm.GetSuggestedActionsAsync("ann@lee.example", new List<string> { "bo@brown.example" }, "conversation", null);
                Assert.Equal(new[] { "Brown purchase" }, vm.Actions.Select(a => a.ActionName));
            }
        }

        [Fact]
        public void UniqueMessageIdIsTheInternetMessageIdElseAHashOfTheMail()
        {
            using (var outlook = new Outlook())
            {
                var mail = outlook.Sent("Contract");
                mail.PropertyAccessor.SetProperty(OutlookStandIn.StandInMailItem.PrInternetMessageId, "<abc@lee.example>");
                Assert.Equal("abc@lee.example", new MailWrapper(mail).GetUniqueMessageId());

                // Without one (as Outlook may have), the id is made from time, sender, To and subject.
                mail.PropertyAccessor.SetProperty(OutlookStandIn.StandInMailItem.PrInternetMessageId, " ");
                var id = new MailWrapper(mail).GetUniqueMessageId();
                Assert.Matches("^[0-9A-F]{64}$", id);
                mail.Subject = "Other";
                Assert.NotEqual(id, new MailWrapper(mail).GetUniqueMessageId());
            }
        }
    }
}
