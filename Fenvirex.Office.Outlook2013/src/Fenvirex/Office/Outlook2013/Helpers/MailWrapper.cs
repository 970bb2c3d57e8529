/*
 * Wraps one Outlook mail item so the add-in can tag it with action details in user properties and
 * upload it, its recipients and its attachments to a REST API. The wrapper keeps only the item's
 * entry and store ids, and the Mail property re-fetches the item from the MAPI session whenever it
 * is needed. UploadEmailAsync is the main path: it collects attachment bytes through GetFiles and
 * builds the email payload through BuildEmail, whose sender, recipient and timestamp helpers also
 * feed the message id. It then looks up or creates the email, its association and its attachments
 * on the server, and finally writes the action properties back onto the mail. The property helpers
 * save the mail both before and after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Win32;
using System.Security.Cryptography;
using Fenvirex.Office.Common.Api.Resources;
using System.IO;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.Api;
using Fenvirex.Api.Rest.Core.Messages.Responses;

namespace Fenvirex.Office.Outlook2013.Helpers
{
    /// <summary>
    /// Holds the ids needed to find a mail again, plus the Sent flag and SentOn time copied from
    /// the item at construction; every member that reads the mail goes through Mail.
    /// </summary>
    class MailWrapper
    {
        /// <summary>
        /// Entry id and store id are set together through SetMailId, and both must be non-empty for
        /// Saved to be true and for GetMailItem to look the item up.
        /// </summary>
        private string entryId;
        private string storeId;
        private MailItem mailItem;
        public bool Sent;
        public DateTime SentOn;

        /// <summary>
        /// The constructor and ClearMail both leave mailItem null, so in practice each access
        /// resolves the item again through GetMailItem and returns null while the ids are unset.
        /// </summary>
        public MailItem Mail
        {
            get {
                if (mailItem != null) {
                    return mailItem;
                }
                return GetMailItem();
            }
        }

        public string ConversationId
        {
            get { return Mail.ConversationID; }
        }

        /// <summary>
        /// True only when both ids are non-empty; a new, never-saved draft has no EntryID yet, so
        /// it stays unsaved until SaveUnsavedMailItem runs.
        /// </summary>
        public bool Saved
        {
            get { return !(String.IsNullOrEmpty(entryId) || String.IsNullOrEmpty(storeId)); }
        }

        public string Subject
        {
            get { return Mail.Subject; }
        }

        /// <summary>
        /// Lower-case folder names that BuildEmail treats as sent folders; it lower-cases the
        /// folder name before comparing, so "Sent Items" matches.
        /// </summary>
        private readonly string[] defaultSentFolderNames = { "sent mail", "sent items" };

        /// <summary>
        /// Copies Sent and SentOn and records the ids when the item's parent is a MAPI folder; a
        /// null item or one with no folder parent yields a wrapper whose Saved is false.
        /// </summary>
        internal MailWrapper(MailItem mailItem)
        {
            if (mailItem != null)
            {
                Sent = mailItem.Sent;
                SentOn = mailItem.SentOn;
                var folder = mailItem.Parent as MAPIFolder;
                if (folder != null)
                {
                    SetMailId(mailItem.EntryID, folder.StoreID);
                }
            }
            this.mailItem = null;
        }

        // true on successful saving
        public bool  SetAssociation(string actionId, string actionName, string orgKey)
        {
            // An unsaved mail is first saved so it gets ids; the action properties are written
            // only if that worked, and the && stops at the first property that fails.
            ErrorHelper.LogMessage("MailWrapper.SetAssociation");

            if (!Saved)
            {
                SaveUnsavedMailItem();
            }
            return (Saved && SetActionProperties(actionId, actionName, orgKey));
        }

        /// <summary>
        /// Takes the mail from Outlook's active window rather than from this wrapper: an
        /// inspector's current item or an explorer's inline reply. After Save assigns an EntryID,
        /// that item's ids are adopted. Any other window type, or a non-mail item, leaves the ids
        /// unchanged.
        /// </summary>
        public void SaveUnsavedMailItem()
        {
            ErrorHelper.LogMessage("MailWrapper.SaveUnsavedMailItem");

            // Outlook
            var outlook = Globals.ThisAddIn.Application;
            MailItem mail = null;
            // Get any open email, instead of using outlook.ActiveInspector().CurrentItem
            Object activeWindow = outlook.ActiveWindow();
            if (activeWindow is Inspector)
            {
                mail = (activeWindow as Inspector).CurrentItem as MailItem;
            }
            else if (activeWindow is Explorer)
            {
                mail = (activeWindow as Explorer).ActiveInlineResponse as MailItem;
            }

            if (mail != null)
            {
                // Store the unsaved mail id
                mail.Save();
                var folder = mail.Parent as MAPIFolder;
                if (folder != null)
                {
                    string entryId = mail.EntryID;
                    string storeId = folder.StoreID;
                    SetMailId(entryId, storeId);
                }
            }
        }

        /// <summary>
        /// Returns false, after logging, when the ids cannot resolve an item. An exception from
        /// Save itself is not caught here.
        /// </summary>
        public bool Save()
        {
            var mail = Mail;
            if (mail != null)
            {
                mail.Save();
                return true;
            }
            ErrorHelper.LogMessage("MailWrapper.Save no mailitem set");
            return false;
        }

        public void ClearMail()
        {
            this.mailItem = null;
        }

        private void SetMailId(string entryId, string storeId)
        {
            this.entryId = entryId;
            this.storeId = storeId;
        }

        /// <summary>
        /// The direct cast throws InvalidCastException when the id names a non-mail item. Callers
        /// that catch SystemException treat that as a failure, since that exception derives from
        /// it.
        /// </summary>
        private MailItem GetMailItem()
        {
            MailItem result = null;
            if (!String.IsNullOrEmpty(entryId) && !String.IsNullOrEmpty(storeId))
            {
                var session = Globals.ThisAddIn.Application.GetNamespace("MAPI");
                result = (MailItem)session.GetItemFromID(entryId, storeId);
            }
            return result;
        }

        public string GetSavedOrgKey()
        {
            return GetMailProperty("Organization (Fenvirex)");
        }

        /// <summary>
        /// Returns null both when the property is missing and when its value is not a string.
        /// Lookup errors are logged and also give null.
        /// </summary>
        public string GetMailProperty(string propertyName)
        {
            string value = null;
            try
            {
                UserProperty property = Mail.UserProperties.Find(propertyName);
                if (property != null)
                {
                    value = property.Value as string;
                }
            }
            catch (System.SystemException e)
            {
                ErrorHelper.LogException(e, "Failed while retrieving mail property: " + propertyName);
            }
            return value;
        }

        /// <summary>
        /// The mail is marked read and saved before the properties are touched, so the item has a
        /// stored copy. A missing property is added as text and then found again before its value
        /// is set. Any SystemException is logged and gives false.
        /// </summary>
        private bool SetMailProperty(string propertyName, string value)
        {
            try
            {
                var mail = Mail;
                mail.UnRead = false;
                mail.Save();
                var userProperties = mail.UserProperties;
                var property = userProperties.Find(propertyName);
                if (property == null)
                {
                    userProperties.Add(propertyName, OlUserPropertyType.olText);
                    property = userProperties.Find(propertyName);
                }
                property.Value = value;
                mail.Save();
                return true;
            }
            catch (System.SystemException e)
            {
                ErrorHelper.LogException(e, "Failed while saving mail property: " + propertyName);
            }
            return false;
        }

        /// <summary>
        /// Same steps as SetMailProperty, except that a new property is added with
        /// AddToFolderFields set to true, so it also becomes a folder field that can be shown as a
        /// column.
        /// </summary>
        private bool SetMailDisplayProperty(string propertyName, string value)
        {
            try
            {
                var mail = Mail;
                mail.UnRead = false;
                mail.Save();
                var userProperties = mail.UserProperties;
                var property = userProperties.Find(propertyName);
                if (property == null)
                {
                    userProperties.Add(propertyName, OlUserPropertyType.olText, true);
                    property = userProperties.Find(propertyName);
                }
                property.Value = value;
                mail.Save();
                return true;
            }
            catch (System.SystemException e)
            {
                ErrorHelper.LogException(e, "Failed while saving mail display property: " + propertyName);
            }
            return false;
        }

        /// <summary>
        /// Writes only when the stored value differs. A missing property reads as null, so clearing
        /// it with "" still creates it with an empty value: null != "" takes the write branch.
        /// </summary>
        private void UpdateMailProperty(string property, string newVal, bool display = false)
        {
            String currentValue = GetMailProperty(property);
            if (currentValue != newVal)
            {
                if (display)
                {
                    SetMailDisplayProperty(property, newVal);
                }
                else
                {
                    SetMailProperty(property, newVal);
                }
            }
        }

        /// <summary>
        /// Writes the action id, action name and organization key as plain properties, then the
        /// action id again as the visible "Assigned" field; a failure stops the chain and later
        /// properties are not written.
        /// </summary>
        private bool SetActionProperties(string actionId, string actionName, string orgKey)
        {
            ErrorHelper.LogMessage("MailWrapper.SetActionProperties");
            return 
                SetMailProperty("ActionId", actionId) &&
                SetMailProperty("ActionName", actionName) &&
                SetMailProperty("Organization (Fenvirex)", orgKey) &&
                SetMailDisplayProperty("Assigned (Fenvirex)", actionId);
        }

        /// <summary>
        /// Removes every property whose name is in Constants.MailPropertyNames, or whose name
        /// contains both "AttachmentIndex" and "LogId". The mail is saved before and after, and any
        /// SystemException is logged and gives false.
        /// </summary>
        public bool RemoveMailProperties()
        {
            ErrorHelper.LogMessage("MailWrapper.RemoveMailProperties");
            try
            {
                var mail = Mail;
                mail.Save();
                var userProperties = mail.UserProperties;
                // Outlook collections are 1-based and re-index after Remove, so after each removal
                // i is set to 0 and the loop restarts at 1. With properties [A, X, B], removing X
                // shifts B to position 2, and the restart still reaches it.
                for (int i = 1; i <= userProperties.Count; i++)
                {
                    var name = userProperties[i].Name;
                    if (Constants.MailPropertyNames.Contains(name) ||
                        (name != null && name.Contains("AttachmentIndex") &&
                        name.Contains("LogId")))
                    {
                        userProperties.Remove(i);
                        i = 0;
                    }
                }
                mail.Save();
                return true;
            }
            catch (System.SystemException e)
            {
                ErrorHelper.LogException(e, "Failed while removing properties");
            }
            return false;
        }

        /// <summary>
        /// Each value is compared before writing, so properties that already hold "" are left alone
        /// and the others are created or blanked. "Assigned" is handled as a display property.
        /// </summary>
        public void ClearProperties()
        {
            ErrorHelper.LogMessage("MailWrapper.ClearProperties");
            UpdateMailProperty("Assigned (Fenvirex)", "", display:true);
            UpdateMailProperty("Organization (Fenvirex)", "");
            UpdateMailProperty("ActionId", "");
            UpdateMailProperty("ActionName", "");
            UpdateMailProperty("FenviRexEmailId", "");
        }

        /// <summary>
        /// Unlike SetActionProperties, this writes ActionName as a display property as well, and it
        /// leaves ActionId untouched.
        /// </summary>
        public void UpdateMailProperties(string actionId, string actionName, string orgKey)
        {
            UpdateMailProperty("Assigned (Fenvirex)", actionId, display: true);
            UpdateMailProperty("ActionName", actionName, display: true);
            UpdateMailProperty("Organization (Fenvirex)", orgKey);
        }

        /// <summary>
        /// Joins the reply-to recipients into one comma-separated string, using the resolved SMTP
        /// address when there is one and the raw recipient address otherwise.
        /// </summary>
        private string BuildReplyRecipients(MailItem mail)
        {
            var sb = new StringBuilder();
			string delimeter = "";
            var recipients = mail.ReplyRecipients;
            for (int i = 1; i <= recipients.Count; i++)
            {
                var recipient = recipients[i];
				var aeEntry = recipient.AddressEntry;
				String smtpAddress = GetSmtpAddress(aeEntry);
                sb.Append(delimeter).Append(FormatRecipient(recipient.Name, String.IsNullOrEmpty(smtpAddress) ? recipient.Address : smtpAddress));
                delimeter = ",";
            }
            return sb.ToString();
        }

        internal string GetToEmailList()
        {
            var mail = Mail;
            return BuildEmailList(mail, OlMailRecipientType.olTo);
        }

        /// <summary>
        /// A null type includes all recipients; otherwise only those whose Type equals the given
        /// kind are included. With format on, two To recipients give "\"N1\" &lt;A1&gt;,\"N2\"
        /// &lt;A2&gt;". With no match the result is "".
        /// </summary>
        private string BuildEmailList(MailItem mail, OlMailRecipientType? type = null, Boolean format = true)
        {
            var sb = new StringBuilder();
            string delimeter = "";
            var recipients = mail.Recipients;
            for (int i = 1; i <= recipients.Count; i++)
            {
                var recipient = recipients[i];
                if (type == null || (recipient.Type == (int)type))
                {
                    var aeEntry = recipient.AddressEntry;
                    String smtpAddress = GetSmtpAddress(aeEntry);
                    smtpAddress = String.IsNullOrEmpty(smtpAddress) ? recipient.Address : smtpAddress;
                    if (format)
                    {
                        smtpAddress = FormatRecipient(recipient.Name, smtpAddress);
                    }
                    sb.Append(delimeter).Append(smtpAddress);
                    delimeter = ",";
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// List form of BuildEmailList that returns an empty list, not an exception, when mail is
        /// null.
        /// </summary>
        private List<String> BuildEmailAddressList(MailItem mail, OlMailRecipientType? type = null, Boolean format = true)
        {
            var addressList = new List<String>();
            if (mail != null)
            {
                var recipients = mail.Recipients;
                for (int i = 1; i <= recipients.Count; i++)
                {
                    var recipient = recipients[i];
                    if (type == null || (recipient.Type == (int)type))
                    {
                        var aeEntry = recipient.AddressEntry;
                        String smtpAddress = GetSmtpAddress(aeEntry);
                        smtpAddress = String.IsNullOrEmpty(smtpAddress) ? recipient.Address : smtpAddress;
                        if (format)
                        {
                            smtpAddress = FormatRecipient(recipient.Name, smtpAddress);
                        }
                        addressList.Add(smtpAddress);
                    }
                }
            }
            return addressList;
        }

        /// <summary>
        /// With format false the entries are bare addresses. A failure while reading recipients is
        /// logged and gives an empty list.
        /// </summary>
        public List<String> GetRecipientAddressList(Boolean format = true)
        {
            try
            {
                var mail = Mail;
                return BuildEmailAddressList(mail, null, format:format);
            }
            catch (System.SystemException e)
            {
                ErrorHelper.LogException(e, "GetRecipientAddressList failed");
            }
            return new List<string>();
        }

        /// <summary>
        /// Picks the recipient whose EntryID equals the mail's ReceivedByEntryID. If several match,
        /// the last one wins, and if none match the result is null.
        /// </summary>
        private string TrueRecipient(MailItem mail)
        {
            var recipients = mail.Recipients;
            String result = null;
            for (int i = 1; i <= recipients.Count; i++)
            {
                var recipient = recipients[i];
                if (mail.ReceivedByEntryID == recipient.EntryID)
                {
                    var aeEntry = recipient.AddressEntry;
                    String smtpAddress = GetSmtpAddress(aeEntry);
                    result = FormatRecipient(recipient.Name, String.IsNullOrEmpty(smtpAddress) ? recipient.Address : smtpAddress);
                }
            }
            return result;
        }

        /// <summary>
        /// Quotes the name and angle-brackets the address, so name N1 with address A1 gives "\"N1\"
        /// &lt;A1&gt;". Quotes inside the name are not escaped.
        /// </summary>
        private string FormatRecipient(string name, string address)
        {
            return String.Format("\"{0}\" <{1}>", name, address);
        }

        /// <summary>
        /// Any SystemException, including the ArgumentNullException thrown for a null mail, is
        /// logged and gives null.
        /// </summary>
        public string GetSenderSmtpAddress()
        {
            try
            {
                var mail = Mail;
                return GetSenderSmtpAddress(mail);
            }
            catch (System.SystemException e)
            {
                ErrorHelper.LogException(e, "GetSenderSmtpAddress failed");
            }
            return null;
        }

        private string GetSenderSmtpAddress(MailItem mail)
        {
            if (mail == null)
            {
                throw new ArgumentNullException();
            }
            // Only Exchange-type senders need resolving. A sent mail with no Sender falls back to
            // SenderEmailAddress, and an unsent draft uses the SMTP address of its send-using
            // account when one is set.
            if (mail.SenderEmailType == "EX")
            {
                var sender = mail.Sender; // intentional not using using
				if (sender != null)
                {
                    String smtp = GetSmtpAddress(sender);
                    return String.IsNullOrEmpty(smtp) ? mail.SenderEmailAddress : smtp;
                }
                else if (!mail.Sent)
                {
					var sendUsingAccount = mail.SendUsingAccount;
                    return sendUsingAccount != null ? sendUsingAccount.SmtpAddress : mail.SenderEmailAddress;
                }
                else
                {
                    return mail.SenderEmailAddress;
                }
            }
            return mail.SenderEmailAddress;
        }

        /// <summary>
        /// Returns null only for a null entry; every other path ends with some address, falling
        /// back to entry.Address whenever a lookup yields nothing or throws.
        /// </summary>
        private string GetSmtpAddress(AddressEntry entry)
        {
            String smtp = null;
            if (entry != null)
            {
                try
                {
                    // The type comparison is case-insensitive through ToLower. Exchange users
                    // resolve through GetExchangeUser, SMTP entries use Address, and distribution
                    // lists use GetExchangeDistributionList.
                    if (entry.Type != null && entry.Type.ToLower() == "ex")
                    {
                        if (entry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry ||
                            entry.AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
                        {
							var exchangeUser = entry.GetExchangeUser();
                            smtp = exchangeUser != null ? exchangeUser.PrimarySmtpAddress : entry.Address;
                        }
                        else if (entry.AddressEntryUserType == OlAddressEntryUserType.olSmtpAddressEntry)
                        {
                            smtp = entry.Address;
                        }
                        else if (entry.DisplayType == OlDisplayType.olDistList)
                        {
							var exchangeDL = entry.GetExchangeDistributionList();
                            smtp = exchangeDL != null ? exchangeDL.PrimarySmtpAddress : entry.Address;
                        }
                        else
                        {
                            try
                            {
                                // For other Exchange entry kinds, the property that the log
                                // message calls PrSmtpAddress is read directly. An empty value or
                                // an exception both fall back to entry.Address.
                                string value = entry.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001E") as string;
                                smtp = String.IsNullOrEmpty(value) ? entry.Address : value;
                            }
                            catch (System.Exception e)
                            {
                                ErrorHelper.LogMessage("AddressEntryUserType " + entry.AddressEntryUserType);
                                ErrorHelper.LogException(e, "Error retrieving PrSmtpAddress property from entry");
                                smtp = entry.Address;
                            }
                        }
                    }
                    else
                    {
                        smtp = entry.Address;
                    }
                }
                catch (System.Exception e)
                {
                    ErrorHelper.LogException(e, "Error retrieving SMTP Address from entry");
                    smtp = entry.Address;
                }
            }
            return smtp;
        }
        //MailItem.SentOn can return a date in the future when Exchange Server and Outlook have different local times set.
        //Cap SentOn at current time
        private string GetSentTimestamp(MailItem mail)
        {
            // Only the year is compared, so a SentOn later in the current year passes through
            // unchanged. The chosen local time is converted to UTC and formatted with "u", giving
            // the pattern "yyyy-MM-dd HH:mm:ssZ".
            DateTime sentOn = mail.SentOn;
            return TimeZoneInfo.ConvertTimeToUtc(sentOn.Year > DateTime.Now.Year ? DateTime.Now : sentOn).ToString("u");
        }

        /// <summary>
        /// Re-resolves the mail through Mail and delegates; a null mail makes the id lookup log an
        /// error and then fail in the hash fallback.
        /// </summary>
        public string GetUniqueMessageId()
        {
            var mail = Mail;
            return GetUniqueMessageId(mail);
        }

        private string GetUniqueMessageId(MailItem mail)
        {
            //Try and retrieve the Mail.InternetMessageId flagged as PR_INTERNET_MESSAGE_ID(0x0x1035001E) & PT_UNICODE(0x001F)
            //If it is null, then build a unique id string from the message contents
            string result = GetInternetMessageId(mail);
            if (result == null)
            {
                result = GenerateUniqueIdFromMessage(mail);
            }
            return result;
        }

        /// <summary>
        /// Variant for BuildEmail, which already has the timestamp, sender, To list and subject;
        /// the hash is built from those same values instead of reading them again.
        /// </summary>
        private string GetUniqueMessageId(MailItem mail, string sentTimestamp, string from, string to, string subject)
        {
            return GetInternetMessageId(mail) ?? GenerateUniqueIdFromMessage(sentTimestamp, from, to, subject);
        }

        private string GetInternetMessageId(MailItem mail)
        {
            String internetMessageId = null;
            var schemaName = "http://schemas.microsoft.com/mapi/proptag/0x1035001F";
            try
            {
                internetMessageId = mail.PropertyAccessor.GetProperty(schemaName) as string;
                // Empty and whitespace-only values are treated as absent. Otherwise the
                // surrounding angle brackets are trimmed, so "<id@host>" becomes "id@host". A read
                // error is logged and gives null.
                if (string.IsNullOrEmpty(internetMessageId) || string.IsNullOrWhiteSpace(internetMessageId))
                {
                    internetMessageId = null;
                }
                else
                {
                    internetMessageId = internetMessageId.Trim(new[] { '<', '>' });
                }
            }
            catch (SystemException e)
            {
                ErrorHelper.LogException(e, "Failed while retrieving mail PrInternetMessageId");
            }
            return internetMessageId;
        }

        /// <summary>
        /// Hashes the values BuildEmail would send, so both overloads give the same id for the same
        /// mail. Any SystemException is logged and gives null.
        /// </summary>
        private string GenerateUniqueIdFromMessage(MailItem mail)
        {
            try
            {
                var sentTimestamp = GetSentTimestamp(mail);
                var from = GetSenderSmtpAddress(mail);
                var to = BuildEmailList(mail, OlMailRecipientType.olTo);
                var subject = mail.Subject;
                return GenerateUniqueIdFromMessage(sentTimestamp, from, to, subject);
            }
            catch (SystemException e)
            {
                ErrorHelper.LogException(e, "Failed to GenerateUniqueIdFromMessage");
            }
            return null;
        }

        private string GenerateUniqueIdFromMessage(string sentTimestamp, string from, string to, string subject)
        {
            // The four strings are joined with no separator, encoded as UTF-8 and hashed with
            // SHA-256. BitConverter gives "AB-CD-…", and removing the dashes leaves 64 upper-case
            // hex characters.
            using (var sha256 = new SHA256Managed())
            {
                var message = sentTimestamp + from + to + subject;
                var utf8Message = Encoding.UTF8.GetBytes(message);
                return BitConverter.ToString(sha256.ComputeHash(utf8Message)).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Pending upload started without an action name. It first sets a boolean named MAPI
        /// property on the mail to false. Being async void, callers cannot await it or see its
        /// result.
        /// </summary>
        public async void UploadEmail(string actionId, FenvirexApi api, bool tagEmail)
        {
            SetProperty("http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/8582000B", false);
            await UploadEmailAsync(actionId, null, api, pending: true, tagEmail: tagEmail);
        }

        /// <summary>
        /// Returns true when the email and its association exist on the server and every attempted
        /// attachment upload succeeded. The user is shown a message box on failure, and also on
        /// success when some attachments were skipped.
        /// </summary>
        public async Task<bool> UploadEmailAsync(string actionId, string actionName, FenvirexApi api, Boolean pending = false, Boolean tagEmail = false)
        {
            var mail = Mail;
            ErrorHelper.LogMessage("MailWrapper.UploadEmailAsync");
            Boolean resultComplete = false;
            Boolean resultMailSuccess = true;
            string emailId = null;
            string orgKey = api.CurrentUser.OrgKey;
            Boolean missingAttachments = false;
            int missingAttachmentsCount = 0;
            try
            {
                // Tags the subject only for pending uploads with tagEmail set and a known org key.
                // For example, org key K and action 42 turn "Hi" into "Hi id=K:a42". This happens
                // before the id is computed, so a hash-based id includes the tag.
                if (pending && (orgKey != null) && tagEmail)
                {
                    mail.Subject = mail.Subject + " id=" + orgKey + ":a" + actionId;
                }
                var files = GetFiles(mail);
                // GetFiles puts null in place of attachments it could not read. The nulls are
                // counted as missing and removed, so attachmentCount is the number of files
                // actually uploadable.
                var attachmentCount = files.Where((f) => f != null).Count();
                if (files.Count > attachmentCount)
                {
                    missingAttachments = true;
                    missingAttachmentsCount = files.Count - attachmentCount;
                    files = files.Where((f) => f != null).ToList();
                }
                // An email with attachments is created as "incomplete" and only marked with the
                // user agent after all its attachments are uploaded, so a later run can tell
                // whether an earlier upload finished.
                var processingStatus = attachmentCount > 0 ? "incomplete" : api.UserAgent;
                var email = BuildEmail(processingStatus, mail);
                
                var uniqueMessageId = GetUniqueMessageId(mail);
                // Single quotes are backslash-escaped for the filter's quoted literal, and the
                // result is then percent-encoded. A null id makes Replace throw, and the outer
                // catch turns that into a failed upload.
                uniqueMessageId = uniqueMessageId.Replace("'", @"\'");
                var urlParameters = new Dictionary<string, string>()
                {
                    { "filter", "uniqueMessageId = '" + Uri.EscapeDataString(uniqueMessageId) + "'" }
                };
                //NOTE all accesses by MailWrapper are done as the current user which is sufficient here.
                ApiResourceResponse<dynamic> response = await api.Resources.Emails.Get(urlParameters);
                if (response.Success)
                {
                    Boolean error = false;
                    Boolean associationExists = false;
                    Boolean mailExistsComplete = false;
                    int attachmentsUploaded = 0;
                    Boolean emailExists = response.Resources.Any();
                    if (emailExists)
                    {
                        // Prefers a copy created by the current user and otherwise takes the first
                        // match. Its stored attachment count and completeness flag decide below
                        // whether attachments still need uploading.
                        dynamic existingEmail = response.Resources.FirstOrDefault((r) => r.links.createdBy == api.CurrentUser.UserId) ?? response.Resources.First();
                        emailId = existingEmail.id.ToString();
                        attachmentsUploaded = Int32.Parse(existingEmail.attachmentCount.ToString());
                        mailExistsComplete = existingEmail.externalReference != "incomplete";
                        urlParameters = new Dictionary<string, string>()
                        {
                            { "fields[emails]", "id" },
                            { "fields[actions]", "id" },
                            { "include", "email,action" },
                            { "filter", "email.id = " + emailId + " AND action.id = " + actionId }
                        };
                        // Checks whether this email is already associated with the action; if so,
                        // nothing needs creating and the result is already complete.
                        response = await api.Resources.EmailAssociations.Get(urlParameters);
                        if (response.Success)
                        {
                            if (response.Resources.Any())
                            {
                                associationExists = true;
                                resultComplete = true;
                            }
                        }
                        else
                        {
                            error = true;
                            ErrorHelper.LogMessage("Email upload failed: failed checking associations");
                            ErrorHelper.LogMessage(response.ErrorsToString());
                        }
                    }
                    // When the association check itself failed, no create, upload or completion
                    // step runs and the method reports failure.
                    if (!error)
                    {
                        //Create email if it doesn't already exist
                        if (!emailExists)
                        {
                            response = await api.Resources.Emails.CreateEmailAsync(email);
                            if (response.Success && response.Resources.Any())
                            {
                                emailId = response.Resources.First().id.ToString();
                            }
                            else
                            {
                                ErrorHelper.LogMessage("Email upload failed: failed making email request");
                                ErrorHelper.LogMessage(response.ErrorsToString());
                            }
                        }

                        //Create association if it doesnt already exist.
                        if (!associationExists && !String.IsNullOrEmpty(emailId))
                        {
                            response = await api.Resources.EmailAssociations.CreateEmailAssociationAsync(emailId, actionId);
                            if (response.Success && response.Resources.Count > 0)
                            {
                                resultComplete = true;
                            }
                            else
                            {
                                ErrorHelper.LogMessage("Email upload failed: failed making email association request");
                                ErrorHelper.LogMessage(response.ErrorsToString());
                            }
                        }

                        //Upload attachments if required
                        if (resultComplete)
                        {
                            // For an existing email, attachments are uploaded only when it is
                            // still marked incomplete and has fewer attachments on the server than
                            // are available locally.
                            if (emailExists)
                            {
                                if (!mailExistsComplete && attachmentsUploaded < attachmentCount)
                                {
                                    // Fetches up to 50 of the email's server attachments, which
                                    // are used to skip files already uploaded.
                                    var attachments = await api.Resources.Attachments.GetAll(new Dictionary<string, string>
                                {
                                    {"filter", "email.id = " + emailId},
                                    {"include", "email"},
                                    {"pageSize", "50" },
                                    {"fields[emails]", "id,to,from,subject,sentTimestamp,createdBy"}
                                });
                                    for (int index = 1; index <= attachmentCount; index++)
                                    {
                                        var file = files.ElementAt(index - 1);
                                        var name = file.Item1;
                                        // The stored "AttachmentIndex" tag was built from the
                                        // attachment's position in Outlook, which the file's own
                                        // detail carries; the index here counts positions in the
                                        // filtered list.
                                        string tag = ((dynamic)file.Item3).oldNfsPath;
                                        // A file is uploaded only when no server attachment
                                        // matches both its display name and its stored tag, so
                                        // attachments from an interrupted earlier run are not
                                        // duplicated.
                                        if (attachments.Any((a) => a.displayName == name && a.oldNfsPath == tag) == false)
                                        {
                                            bool result = await UploadAttachment(api, index, file.Item2, name, emailId, file.Item3);
                                            resultMailSuccess = resultMailSuccess && result;
                                        }
                                    }
                                }
                            }
                            else if (attachmentCount > 0)
                            {
                                // A newly created email gets every uploadable file, numbered from
                                // 1 in the order of the filtered list.
                                for (int index = 1; index <= attachmentCount; index++)
                                {
                                    var file = files.ElementAt(index - 1);
                                    var name = file.Item1;
                                    bool result = await UploadAttachment(api, index, file.Item2, name, emailId, file.Item3);
                                    resultMailSuccess = resultMailSuccess && result;
                                }
                            }
                        }
                        // Marks the email complete by replacing "incomplete" with the user agent.
                        // It is skipped for emails that were already complete. A failure here
                        // turns the whole result into a failure even though the data was uploaded.
                        if (!mailExistsComplete && resultComplete && resultMailSuccess)
                        {
                            response = await api.Resources.Emails.UpdateExternalReference(emailId, api.UserAgent);
                            if (!response.Success)
                            {
                                resultComplete = false;
                                ErrorHelper.LogMessage("Failed to set external reference");
                                ErrorHelper.LogMessage(response.ErrorsToString());
                            }
                        }
                    }
                }
                else
                {
                    ErrorHelper.LogMessage("Email upload failed: failed checking emails");
                    ErrorHelper.LogMessage(response.ErrorsToString());
                }
                files = null;
                email = null;
                response = null;
            }
            catch (System.Exception ex)
            {
                ErrorHelper.LogException(ex, "Error uploading email");
                resultComplete = false;
            }
            mail = null;
            // On success the action properties are written onto the mail only for non-pending
            // uploads. resultMailSuccess stays true unless an attachment failed, which lets the
            // error text say whether the email or its attachments failed.
            if (resultComplete && resultMailSuccess)
            {
                if (!pending)
                {
                    UpdateMailProperties(actionId, actionName, orgKey);
                }
                if (missingAttachments)
                {
                    ShowMessage(missingAttachmentsCount + " attachment" + (missingAttachmentsCount > 1 ? "s" : "") + " unable to be uploaded");
                }
                return true;
            } else {
                string emailOrAttachmentError = resultMailSuccess ? "the email" : "email attachments";
                ErrorHelper.LogMessage("MailWrapper.UploadEmailAsync failed");
                ShowUploadError("There was a problem uploading " + emailOrAttachmentError + ", please retry");
                return false;
            }
        }

        // WPF's MessageBox is kept out of UploadEmailAsync, so it runs where only these messages
        // would need WPF.
        private static void ShowMessage(string text)
        {
            MessageBox.Show(text);
        }

        private static void ShowUploadError(string text)
        {
            MessageBox.Show(text, "Email Upload Error", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Two requests: the bytes are uploaded as a file first, and then an attachment record
        /// linking the file id to the email is created. A failure at either step is logged with the
        /// email id, index and file name, and gives false.
        /// </summary>
        private async Task<bool> UploadAttachment(FenvirexApi api, int attachmentIndex, byte[] file, string fileName, string emailId, dynamic attachmentDetail)
        {
            bool result;
            var attachmentFileResponse = await api.Resources.Files.CreateFileAsync(file, fileName);
            if (attachmentFileResponse.Success && attachmentFileResponse.Resources.Any())
            {
                var fileId = attachmentFileResponse.Resources.First().id;
                dynamic attachment = BuildAttachment(attachmentDetail, fileId, fileName, emailId);
                dynamic attachmentResponse = await api.Resources.Attachments.CreateAttachmentAsync(attachment);
                if (!(attachmentResponse.Success && attachmentResponse.Resources.Count > 0))
                {
                    result = false;
                    ErrorHelper.LogMessage("Failed creating attachment");
                    ErrorHelper.LogMessage(attachmentResponse.ErrorsToString());
                    ErrorHelper.LogMessage("fileId: " + fileId);
                }
                else
                {
                    result = true;
                }
                fileId = null;
            }
            else
            {
                result = false;
                ErrorHelper.LogMessage("Failed creating file");
                ErrorHelper.LogMessage(attachmentFileResponse.ErrorsToString());
            }
            if (!result)
            {
                ErrorHelper.LogMessage("emailId: " + emailId);
                ErrorHelper.LogMessage("index: " + attachmentIndex);
                ErrorHelper.LogMessage("fileName: " + fileName);
                ErrorHelper.LogMessage("Failed to upload attachment:");
            }
            return result;
        }

        /// <summary>
        /// Builds the anonymous payload object for email creation; externalReference carries either
        /// "incomplete" or the user agent.
        /// </summary>
        private object BuildEmail(string externalReference, MailItem mail)
        {
            var direction = Direction.Incoming;
            var folder = mail.Parent as MAPIFolder;
            var folderName = "";
            if (folder != null)
            {
                folderName = folder.Name;
                folderName = folderName.ToLower();
            }
            // Unsent mails (drafts) and mails in a folder named like a sent folder count as
            // outgoing, and everything else as incoming. Folder names are compared in lower case.
            if (!mail.Sent || defaultSentFolderNames.Contains(folderName))
            {
                direction = Direction.Outgoing;
            }
            else
            {
                direction = Direction.Incoming;
            }
            var importance = "Normal";
            switch (mail.Importance)
            {
                case OlImportance.olImportanceLow:
                    importance = "Low";
                    break;
                case OlImportance.olImportanceHigh:
                    importance = "High";
                    break;
                default:
                    importance = "Normal";
                    break;
            }

            var privacy = "Normal";
            switch (mail.Sensitivity)
            {
                case OlSensitivity.olConfidential:
                    privacy = "Company-Confidential";
                    break;
                case OlSensitivity.olPersonal:
                    privacy = "Personal";
                    break;
                case OlSensitivity.olPrivate:
                    privacy = "Private";
                    break;
                default:
                    privacy = "Normal";
                    break;
            }
            var sentTimestamp = GetSentTimestamp(mail);
            var sender = GetSenderSmtpAddress(mail);
            var to = BuildEmailList(mail, OlMailRecipientType.olTo);
            var subject = mail.Subject;
            
            // Uses the already gathered timestamp, sender, To list and subject, so the hash
            // fallback matches GenerateUniqueIdFromMessage(mail).
            var messageId = GetUniqueMessageId(mail, sentTimestamp, sender, to, subject);
            string plainTextBody = null;
            // Blank or whitespace-only bodies are sent as null, while the HTML body is always sent
            // as read from Outlook.
            if (!String.IsNullOrEmpty(mail.Body) && !String.IsNullOrWhiteSpace(mail.Body))
            {
                plainTextBody = mail.Body;
            }

            var email = new
            {
                direction = direction == Direction.Incoming ? "I" : "O",
                read = direction == Direction.Incoming ? "Read" : "Sent",
                privacy = privacy,
                importance = importance,
                uniqueMessageId = messageId,
                subject = subject,
                plainTextBody = plainTextBody,
                htmlBody = mail.HTMLBody,
                sentTimestamp = sentTimestamp,
                receivedTimestamp = TimeZoneInfo.ConvertTimeToUtc(mail.ReceivedTime).ToString("u"),
                from = sender,
                to = to,
                cc = BuildEmailList(mail, OlMailRecipientType.olCC),
                bcc = BuildEmailList(mail, OlMailRecipientType.olBCC),
                trueRecipient = TrueRecipient(mail),
                replyRecipients = BuildReplyRecipients(mail),
                folder = "",
                mailLocation = "",
                externalReference = externalReference
            };
            mail = null;
            return email;
        }

        /// <summary>
        /// Copies the detail from BuildAttachmentDetail and joins the server file id and file name
        /// with ";" in the file field.
        /// </summary>
        private object BuildAttachment(dynamic attachmentDetail,string fileId, String fileName, String emailId)
        {
            return new
            {
                contentDisposition = attachmentDetail.contentDisposition,
                mimeContentId = attachmentDetail.mimeContentId,
                displayName = attachmentDetail.displayName,
                oldNfsPath = attachmentDetail.oldNfsPath,
                file = fileId + ";" + fileName,
                email = new { id = emailId }
            };
        }

        /// <summary>
        /// Only rich text and HTML bodies can produce inline attachments, each judged by its own
        /// MAPI value. Plain-text and other formats always give "attachment". The 1-based Outlook
        /// position is stored as a tag, so index "3" gives "AttachmentIndex3".
        /// </summary>
        private object BuildAttachmentDetail(OlBodyFormat bodyFormat, string prAttachContentId,
                                                long prAttachMethod, long prAttachFlags, String index, string fileName)
        {
            bool isInline = false;
            switch (bodyFormat)
            {
                case OlBodyFormat.olFormatRichText:
                    isInline = prAttachMethod == 6;
                    break;
                case OlBodyFormat.olFormatHTML:
                    isInline = prAttachFlags >= 4;
                    break;
                case OlBodyFormat.olFormatPlain:
                default: break;
            }
            return new
            {
                contentDisposition = isInline ? "inline" : "attachment",
                mimeContentId = prAttachContentId,
                displayName = fileName,
                oldNfsPath = "AttachmentIndex" + index
            };
        }

        /// <summary>
        /// Returns one (file name, bytes, detail) tuple per readable attachment, in Outlook order.
        /// OLE attachments and unsafe file names are represented by null, while type 7 links are
        /// dropped entirely and so are not counted as missing.
        /// </summary>
        private List<Tuple<string,byte[],Object>> GetFiles(MailItem mail)
        {
            var attachments = mail.Attachments;
            var results = new List<Tuple<string, byte[], dynamic>>();
            var count = attachments.Count;
            var bodyformat = mail.BodyFormat;
			// Takes the first four characters of Outlook's version string to build the per-version
			// Outlook security registry key that is read for OutlookSecureTempFolder.
			string outlookSecureFolder = Globals.ThisAddIn.Application.Version.Substring(0, 4);
			string outlookSecureFolderKeyPath = @"HKEY_CURRENT_USER\Software\Microsoft\Office\" + outlookSecureFolder + @"\Outlook\Security";
            for (int i=1; i <= count; i++)
            {
                Attachment attachment = attachments[i];
                if (attachment.Type == OlAttachmentType.olOLE)
                {
                    ErrorHelper.LogMessage("Cannot upload ole attachment " + attachment.DisplayName + ", item will be skipped");
					results.Add(null);
                    continue;
                }
                if ((int)attachment.Type == 7) {
					//Attached sharepoint links are not supported
					ErrorHelper.LogMessage("Skipping linked sharepoint attachment");
					continue;
				}
				var tempFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Fenvirex.Office.Common.Constants.TempFolderPath;
				if (!Directory.Exists(tempFolder))
				{								
					Directory.CreateDirectory(tempFolder);
				}
				var attachmentFileName = attachment.FileName;
				// Path.GetFileName drops any directory part, and the check then requires the full
				// path to sit directly in the temp folder. A name such as ".." resolves to the
				// temp folder's parent, fails the check and is skipped.
				var tempPath = Path.GetFullPath(Path.Combine(tempFolder, Path.GetFileName(attachmentFileName)));
				if (!String.Equals(Path.GetDirectoryName(tempPath), Path.GetFullPath(tempFolder).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
				{
					ErrorHelper.LogMessage("Cannot upload attachment with invalid file name " + attachmentFileName + ", item will be skipped");
					results.Add(null);
					continue;
				}
				var outlookSecureFolderPath = Registry.GetValue(outlookSecureFolderKeyPath, "OutlookSecureTempFolder", null) as string;
				if (outlookSecureFolderPath != null)
				{
					if (Directory.Exists(outlookSecureFolderPath))
					{
						var secureFolder = new DirectoryInfo(outlookSecureFolderPath);
						var displayName = attachmentFileName;
						// The extension is cut at the last dot, so "report.v2.pdf" gives
						// "report.v2", which is the text matched against the secure temp file
						// names.
						var lastIndexOfPeriod = displayName.LastIndexOf(".");
						var partialName = (lastIndexOfPeriod > 0) ? displayName.Substring(0,lastIndexOfPeriod) : displayName;
						// Any file in Outlook's secure temp folder whose name contains the
						// attachment name without its extension (the whole name when it only has a
						// leading dot) is deleted. A failure to delete is only logged.
						var secureFiles = secureFolder.GetFiles().Where((f) => f.Name.Contains(partialName));
						foreach (var secureFile in secureFiles)
						{
							try
							{
								secureFile.Delete();
							}
							catch (System.Exception)
							{
								ErrorHelper.LogMessage("Failed to delete file from outlook secure tempfolder");
							}
						}
					}
				}
				// Reads the content id and the two MAPI numbers that BuildAttachmentDetail uses to
				// decide whether the attachment is inline.
				var prAttachContentId = attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001F") as string;
				long prAttachMethod = (long)attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x37050003");
				long prAttachFlags = (long)attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x37140003");
                String index = i.ToString();
                var attachmentDetail = BuildAttachmentDetail(bodyformat, prAttachContentId, prAttachMethod, prAttachFlags, index, attachmentFileName);
				// The attachment is written to the temp path and read back whole into memory. The
				// temp copy is then deleted, and a failed delete is only logged.
				attachment.SaveAsFile(tempPath);
                byte[] bytes;
                using (var stream = File.Open(tempPath, FileMode.Open))
                {
					bytes = new byte[stream.Length];
					stream.Read(bytes, 0, (int)stream.Length);
                }
                try
                {
                    File.Delete(tempPath);
                }
                catch (System.Exception)
                {
                    ErrorHelper.LogMessage("Failed to delete file from temp folder");
                }
				results.Add(Tuple.Create(attachmentFileName, bytes,attachmentDetail));
            }
            attachments = null;
            mail = null;
            return results;
        }

        /// <summary>
        /// Writes a MAPI property on the freshly resolved mail through its PropertyAccessor; the
        /// mail is not saved here.
        /// </summary>
        private void SetProperty(string schemaName, dynamic value)
        {
            Mail.PropertyAccessor.SetProperty (schemaName, value);			
        }

        /// <summary>
        /// Adds the file by value and saves the mail. Any exception is logged, shown to the user
        /// with the file name, and gives false.
        /// </summary>
        public Boolean AddAttachment(string path, string fileName)
        {
            Boolean result = false;
            try
            {
                var mail = Mail;
                mail.Attachments.Add(path, OlAttachmentType.olByValue, 1, fileName); //Pos is the point that the file should be inserted in the document. with 1 we insert it in in the beginning of the document normal and its good for icons.
                mail.Save();
                result = true;
            }
            catch (System.Exception e)
            {
                ErrorHelper.LogException(e, "Error in AddAttachment");
                ShowMessage("Error adding attachment " + fileName);
            }
            return result;
        }
    }
}
