// Stand-in (stubs/Outlook/Host): the mail model of the stand-in Outlook. A mail keeps what is set on
// it (subject, body, recipients, user properties, MAPI properties, attachments as bytes that
// SaveAsFile writes out), gets an entry id when saved and is filed in its store's folders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    public class StandInMailItem : MailItem
    {
        public const string PrInternetMessageId = "http://schemas.microsoft.com/mapi/proptag/0x1035001F";

        private readonly OutlookApplication application;
        private readonly StandInRecipients recipients = new StandInRecipients();

        internal StandInMailItem(OutlookApplication application)
        {
            this.application = application;
            Attachments = new StandInAttachments();
            UserProperties = new StandInUserProperties();
            PropertyAccessor = new StandInPropertyAccessor();
            ReplyRecipients = new StandInRecipients();
            ConversationID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            BodyFormat = OlBodyFormat.olFormatHTML;
            Importance = OlImportance.olImportanceNormal;
            SenderEmailType = "SMTP";
            UnRead = true;
            // Outlook's date for "none" until the mail is received or sent.
            SentOn = ReceivedTime = new DateTime(4501, 1, 1);
        }

        public Attachments Attachments { get; }
        public string Body { get; set; }
        public OlBodyFormat BodyFormat { get; set; }
        public string ConversationID { get; set; }
        public string EntryID { get; private set; }
        public string HTMLBody { get; set; }
        public OlImportance Importance { get; set; }
        public object Parent { get { return Folder; } }
        public PropertyAccessor PropertyAccessor { get; }
        public string ReceivedByEntryID { get; set; }
        public DateTime ReceivedTime { get; set; }
        public Recipients Recipients { get { return recipients; } }
        public Recipients ReplyRecipients { get; }
        public Account SendUsingAccount { get; set; }
        public AddressEntry Sender { get; set; }
        public string SenderEmailAddress { get; set; }
        public string SenderEmailType { get; set; }
        public OlSensitivity Sensitivity { get; set; }
        public bool Sent { get; set; }
        public DateTime SentOn { get; set; }
        public string Subject { get; set; }
        public bool UnRead { get; set; }
        public UserProperties UserProperties { get; }

        /// <summary>The folder the mail is filed in; null until it is saved.</summary>
        public StandInFolder Folder { get; internal set; }

        public string To
        {
            get { return string.Join(";", recipients.OfType(OlMailRecipientType.olTo).Select(r => r.Address)); }
            set
            {
                recipients.RemoveType(OlMailRecipientType.olTo);
                foreach (var address in (value ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    recipients.Add(address.Trim(), OlMailRecipientType.olTo);
            }
        }

        public void Display(object Modal = null)
        {
            // Nothing is shown and Modal is ignored: the stub only makes a new inspector on this
            // mail the application's active window.
            application.ActiveWindowObject = new StandInInspector(this);
        }

        /// <summary>A new mail is filed in the drafts folder of the default store when first saved.</summary>
        public void Save()
        {
            if (EntryID == null)
                EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            if (Folder == null)
                application.DefaultStore.Drafts.Add(this);
        }

        /// <summary>
        /// Sends as Outlook does: ItemSend is raised first and may cancel; otherwise the mail gets
        /// its internet message id and send time and moves to the sent mail folder.
        /// </summary>
        public void Send()
        {
            if (!application.RaiseItemSend(this))
                return;
            Save();
            Sent = true;
            SentOn = ReceivedTime = DateTime.Now;
            PropertyAccessor.SetProperty(PrInternetMessageId, "<" + Guid.NewGuid().ToString("N") + "@standin.outlook>");
            var store = Folder.Store;
            Folder.Remove(this);
            store.SentMail.Add(this);
        }
    }

    public class StandInPropertyAccessor : PropertyAccessor
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>As in Outlook, asking for a property that was never set throws.</summary>
        public dynamic GetProperty(string SchemaName)
        {
            object value;
            if (!values.TryGetValue(SchemaName, out value))
                throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.");
            return value;
        }

        public void SetProperty(string SchemaName, object Value)
        {
            values[SchemaName] = Value;
        }
    }

    public class StandInUserProperty : UserProperty
    {
        public string Name { get; internal set; }
        public object Value { get; set; }
    }

    public class StandInUserProperties : UserProperties
    {
        private readonly List<StandInUserProperty> list = new List<StandInUserProperty>();

        public int Count { get { return list.Count; } }

        public UserProperty this[object Index]
        {
            // Only an index works here; Outlook also accepts a property name.
            get { return list[Convert.ToInt32(Index) - 1]; }
        }

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            var property = new StandInUserProperty { Name = Name, Value = Type == OlUserPropertyType.olText ? "" : null };
            list.Add(property);
            return property;
        }

        public UserProperty Find(string Name, object Custom = null)
        {
            return list.FirstOrDefault(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));
        }

        public void Remove(int Index)
        {
            list.RemoveAt(Index - 1);
        }
    }

    public class StandInAttachment : Attachment
    {
        internal byte[] Bytes;

        public StandInAttachment()
        {
            PropertyAccessor = new StandInPropertyAccessor();
            // PR_ATTACH_CONTENT_ID (none), PR_ATTACH_METHOD (by value) and PR_ATTACH_FLAGS, which
            // Outlook has on every attachment.
            PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001F", null);
            PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x37050003", 1);
            PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x37140003", 0);
        }

        public PropertyAccessor PropertyAccessor { get; }
        public string DisplayName { get; set; }
        public string FileName { get; internal set; }
        public int Index { get; internal set; }
        public OlAttachmentType Type { get; internal set; }

        public void SaveAsFile(string Path)
        {
            File.WriteAllBytes(Path, Bytes);
        }
    }

    public class StandInAttachments : Attachments
    {
        private readonly List<StandInAttachment> list = new List<StandInAttachment>();

        public int Count { get { return list.Count; } }

        public Attachment this[object Index] { get { return list[Convert.ToInt32(Index) - 1]; } }

        /// <summary>Source is a file path; its bytes are kept in the mail.</summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            // An Outlook item as Source fails this cast, unlike Outlook, which attaches the item;
            // Position is ignored.
            var path = (string)Source;
            var attachment = new StandInAttachment
            {
                Bytes = File.ReadAllBytes(path),
                FileName = Path.GetFileName(path),
                DisplayName = DisplayName as string ?? Path.GetFileName(path),
                Type = Type is OlAttachmentType ? (OlAttachmentType)Type : OlAttachmentType.olByValue,
                Index = list.Count + 1
            };
            list.Add(attachment);
            return attachment;
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }

    public class StandInAddressEntry : AddressEntry
    {
        public StandInAddressEntry()
        {
            PropertyAccessor = new StandInPropertyAccessor();
        }

        public ExchangeUser GetExchangeUser() { return null; }
        public ExchangeDistributionList GetExchangeDistributionList() { return null; }
        public OlAddressEntryUserType AddressEntryUserType { get; set; }
        public PropertyAccessor PropertyAccessor { get; }
        public string Address { get; set; }
        public OlDisplayType DisplayType { get; set; }
        public string Type { get; set; }
    }

    public class StandInRecipient : Recipient
    {
        public string Address { get { return AddressEntry.Address; } }
        public AddressEntry AddressEntry { get; set; }
        public string EntryID { get; internal set; }
        public string Name { get; internal set; }
        public int Type { get; set; }
    }

    public class StandInRecipients : Recipients
    {
        private readonly List<StandInRecipient> list = new List<StandInRecipient>();

        public int Count { get { return list.Count; } }

        /// <summary>
        /// Only an index works here; Outlook also matches a recipient by name.
        /// </summary>
        public Recipient this[object Index] { get { return list[Convert.ToInt32(Index) - 1]; } }

        internal void Add(string address, OlMailRecipientType type)
        {
            list.Add(new StandInRecipient
            {
                AddressEntry = new StandInAddressEntry { Address = address, Type = "SMTP", AddressEntryUserType = OlAddressEntryUserType.olSmtpAddressEntry },
                EntryID = Guid.NewGuid().ToString("N"),
                Name = address,
                Type = (int)type
            });
        }

        internal IEnumerable<StandInRecipient> OfType(OlMailRecipientType type)
        {
            return list.Where(r => r.Type == (int)type);
        }

        internal void RemoveType(OlMailRecipientType type)
        {
            list.RemoveAll(r => r.Type == (int)type);
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
