// Example: does Outlook's part and no more. It builds the stand-in Outlook, loads the Outlook add-in
// as VSTO would and starts it, shows a mail in the reading pane (the add-in's form region gets
// FormRegionShowing), and sends a draft linked to an action as the add-in's panel tags one
// (Outlook raises ItemSend). The add-in reaches the service as the signed-in user of this machine.
using System;
using System.Threading;
using Fenvirex.Office.Outlook2013;
using Microsoft.Office.Tools.Ribbon;
using OutlookStandIn;

namespace Fenvirex.Examples
{
    static class Program
    {
        static void Main(string[] args)
        {
            // Outlook's UI thread has a synchronization context: the add-in's awaits resume on it.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

            var outlook = new OutlookApplication();
            var addIn = outlook.LoadAddIn(typeof(ThisAddIn));
            Print(addIn.Ribbons[0], "Started");

            var received = outlook.Receive("client@example.com", "Contract", "Please find the contract.", DateTime.Now.AddHours(-1));
            try
            {
                var regions = outlook.ShowInReadingPane(received);
                Console.WriteLine("Shown \"" + received.Subject + "\" with " + regions.Count + " form region(s)");
            }
            catch (Exception e)
            {
                // The region hosts the add-in's WPF panel, which needs WPF (not in Mono).
                Console.WriteLine("Shown \"" + received.Subject + "\"; the form region could not be made: " + (e.InnerException ?? e).GetType().Name + ": " + (e.InnerException ?? e).Message);
            }

            var actionId = args.Length > 0 ? args[0] : "1";
            var orgKey = args.Length > 1 ? args[1] : "";
            var draft = outlook.NewMail();
            draft.To = "client@example.com";
            draft.Subject = "Re: Contract";
            draft.Body = "Signed copy attached.";
            draft.Save();
            foreach (var property in new[] { "ActionId", "Organization (Fenvirex)" })
            {
                draft.UserProperties.Add(property, Microsoft.Office.Interop.Outlook.OlUserPropertyType.olText);
            }
            draft.UserProperties.Find("ActionId").Value = actionId;
            draft.UserProperties.Find("Organization (Fenvirex)").Value = orgKey;
            draft.Send();
            Console.WriteLine("Sent \"" + draft.Subject + "\" linked to action " + actionId + " (in " + draft.Folder.FolderPath + ")");

            // The add-in uploads a linked mail while Outlook goes on; give it time to finish.
            Thread.Sleep(3000);
            outlook.Quit();
        }

        static void Print(RibbonBase ribbon, string title)
        {
            Console.WriteLine(title);
            foreach (var tab in ribbon.Tabs)
            {
                foreach (var group in tab.Groups)
                {
                    Console.WriteLine("  " + tab.Label + " / " + group.Name + (group.Visible ? "" : " (hidden)"));
                    foreach (var item in group.Items)
                    {
                        Console.WriteLine("    " + item.Label + (item.Visible ? "" : " (hidden)"));
                    }
                }
            }
        }
    }
}
