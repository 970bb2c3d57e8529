// Stand-in (stubs/Outlook/Host) for Outlook itself: the application the add-in is loaded into, with
// one mail store, an explorer, the active window, new mails, ItemSend on send, and the form regions
// Outlook shows for an item, through the stand-in VSTO runtime (stubs/Outlook/Tools).
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;

namespace OutlookStandIn
{
    public class OutlookApplication : Application
    {
        private readonly StandInNameSpace session = new StandInNameSpace();

        public OutlookApplication(string userAddress = "user@standin.example")
        {
            UserAddress = userAddress;
            session.List.Add(new StandInStore(userAddress));
            Explorer = new StandInExplorer();
            ActiveWindowObject = Explorer;
        }

        public string Name { get { return "Outlook"; } }
        public string Version { get { return "15.0.0.0"; } }
        public NameSpace Session { get { return session; } }

        /// <summary>The address mails are sent from.</summary>
        public string UserAddress { get; }

        public StandInStore DefaultStore { get { return session.List[0]; } }
        public StandInExplorer Explorer { get; }

        /// <summary>The window in front: the explorer, or the inspector of a mail opened on its own.</summary>
        public object ActiveWindowObject { get; set; }

        /// <summary>The add-in Outlook has loaded.</summary>
        private OutlookAddInBase addIn;

        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        public Explorer ActiveExplorer()
        {
            return Explorer;
        }

        public object ActiveWindow()
        {
            return ActiveWindowObject;
        }

        public object CreateItem(OlItemType ItemType)
        {
            return NewMail();
        }

        public NameSpace GetNamespace(string Type)
        {
            return session;
        }

        public StandInMailItem NewMail()
        {
            return new StandInMailItem(this) { SenderEmailAddress = UserAddress };
        }

        /// <summary>A mail that arrives in the inbox from someone else.</summary>
        public StandInMailItem Receive(string from, string subject, string body, DateTime sentOn)
        {
            var mail = NewMail();
            mail.SenderEmailAddress = from;
            mail.Subject = subject;
            mail.Body = body;
            mail.To = UserAddress;
            mail.Sent = true;
            mail.SentOn = mail.ReceivedTime = sentOn;
            mail.PropertyAccessor.SetProperty(StandInMailItem.PrInternetMessageId, "<" + Guid.NewGuid().ToString("N") + "@" + from.Substring(from.IndexOf('@') + 1) + ">");
            DefaultStore.Inbox.Add(mail);
            mail.Save();
            return mail;
        }

        /// <summary>Raises ItemSend; false when a handler cancelled the send.</summary>
        internal bool RaiseItemSend(MailItem mail)
        {
            var cancel = false;
            ItemSend?.Invoke(mail, ref cancel);
            return !cancel;
        }

        /// <summary>Loads and starts the add-in, as Outlook does at its start.</summary>
        public OutlookAddInBase LoadAddIn(Type addInType)
        {
            addIn = OutlookAddInRuntime.Load(addInType, this);
            return addIn;
        }

        public void Quit()
        {
            if (addIn != null)
                OutlookAddInRuntime.Unload(addIn);
            addIn = null;
        }

        /// <summary>
        /// Shows a mail in the explorer's reading pane: it becomes the selection and the add-in's
        /// form regions are shown for it.
        /// </summary>
        public IList<IFormRegion> ShowInReadingPane(MailItem mail)
        {
            addIn.CloseFormRegions(Explorer);
            Explorer.Selected.Clear();
            Explorer.Selected.Add(mail);
            ActiveWindowObject = Explorer;
            return addIn.ShowFormRegions(Explorer, new StandInFormRegion(mail));
        }
    }
}
