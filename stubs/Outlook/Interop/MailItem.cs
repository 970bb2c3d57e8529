// Stand-in (stubs/Outlook): plain declaration of an Outlook interop type that the add-in uses and
// 006 does not embed itself. It is compiled into the add-in beside 006's own embedded interop types,
// as an add-in embeds the interop types it uses; the stand-in Outlook (stubs/Outlook/Host) implements it.
namespace Microsoft.Office.Interop.Outlook
{
    public interface MailItem
    {
        Attachments Attachments { get; }
        string Body { get; set; }
        OlBodyFormat BodyFormat { get; }
        string ConversationID { get; }
        string EntryID { get; }
        string HTMLBody { get; }
        OlImportance Importance { get; }
        object Parent { get; }
        PropertyAccessor PropertyAccessor { get; }
        string ReceivedByEntryID { get; }
        System.DateTime ReceivedTime { get; }
        Recipients Recipients { get; }
        Recipients ReplyRecipients { get; }
        Account SendUsingAccount { get; }
        AddressEntry Sender { get; }
        string SenderEmailAddress { get; }
        string SenderEmailType { get; }
        OlSensitivity Sensitivity { get; }
        bool Sent { get; }
        System.DateTime SentOn { get; }
        string Subject { get; set; }
        string To { get; set; }
        bool UnRead { get; set; }
        UserProperties UserProperties { get; }
        void Display(object Modal = null);
        void Save();
    }
}
