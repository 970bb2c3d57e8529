using Fenvirex.Api;
using Fenvirex.Api.Messages;
using Fenvirex.Api.Models;
using Fenvirex.Office.Outlook2013.UI.Associate;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Attachment = Fenvirex.Api.Models.Attachment;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.CSharp.RuntimeBinder;

namespace Fenvirex.Office.Outlook2013
{
    /// <summary>
    /// Provide helper methods for working with the MailItem class 
    /// and the Email Api class.
    /// </summary>
    public static class MailHelper
    {

        /// <summary>
        /// Retrieve the user property from the email, if it exists.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="mail"></param>
        /// <returns>The value for that property</returns>
        public static string GetMailProperty(string propertyName, Outlook.MailItem mail)
        {
            var userProperties = mail.UserProperties;
            var prop = userProperties.Find(propertyName);

            // Get the value from the matching user property if it exists.
            string propertyValue = null;
            if (prop != null)
            {
                // A property that exists but holds a non-string value also yields null.
                propertyValue = prop.Value as string;
            }

            return propertyValue;
        }


        /// <summary>
        /// Apply custom properties to the associated email.
        /// </summary>
        /// <param name="mail"></param>
        /// <returns></returns>
        public static bool SetMailProperty(string propertyName, string value, Outlook.MailItem mail)
        {
            try
            {
                Trace.WriteLine($"Set {propertyName} property");

                // Forcing the email to be saved will create the property if it doesn't already exist
                mail.UnRead = false;
                // The mail is saved and marked read before the property lookup, and saved again
                // after the value is set so the property persists.
                mail.Save();

                var userProperties = mail.UserProperties;
                var prop = userProperties.Find(propertyName);

                if (prop == null)
                {
                    // Doesn't exist, creating
                    userProperties.Add(propertyName, Outlook.OlUserPropertyType.olText);
                    prop = userProperties.Find(propertyName);
                }

                prop.Value = value;
                mail.Save();

                Trace.WriteLine($"Done {propertyName} property");
                return true;
            }
            catch (SystemException ex)
            {
                Trace.WriteLine($"Failed while saving mail property: {propertyName}");
                Trace.WriteLine($"Message: {ex.Message}");
                Trace.WriteLine($"StackTrace: {ex.StackTrace}");
            }

            return false;
        }


        /// <summary>
        /// Remove the custom properties from the associated email.
        /// </summary>
        /// <param name="mail"></param>
        /// <returns></returns>
        public static bool RemoveMailProperties(Outlook.MailItem mail)
        {
            try
            {
                Trace.WriteLine("Remove all properties");
                mail.Save();

                var userProperties = mail.UserProperties;
                 
                // Outlook starts its numbering at 1
                for (var i = 1; i <= userProperties.Count; i++)
                {
                    var prop = userProperties[i];
                    var name = prop.Name;
                    if (Constants.MailPropertyNames.Contains(name))
                    { 
                        // Only properties whose names are in Constants.MailPropertyNames are
                        // removed. Any other user properties on the mail are left alone.
                        userProperties.Remove(i);
                        i--;
                    }
                }

                mail.Save();

                Trace.WriteLine("Done removing properties");
                return true;
            }
            catch (SystemException ex)
            {
                Trace.WriteLine("Failed while removing properties");
                Trace.WriteLine($"Message: {ex.Message}");
                Trace.WriteLine($"StackTrace: {ex.StackTrace}");
            }
            return false;
        }


        /// <summary>
        /// Check if the email has a Fenvirex email id assigned.
        /// </summary>
        /// <param name="mail"></param>
        /// <returns></returns>
        public static bool IsEmailUploaded(Outlook.MailItem mail)
        {
            int emailId;

            // True only when the stored id parses as an int. A missing, empty or non-numeric value
            // counts as not uploaded.
            return int.TryParse(GetMailProperty("FenviRexEmailId", mail), out emailId);
        }


        /// <summary>
        /// Check if the email has a Fenvirex action id assigned.
        /// </summary>
        /// <param name="mail"></param>
        /// <returns></returns>
        public static bool IsActionAssigned(Outlook.MailItem mail)
        {
            int actionId;

            // True only when the stored action id parses as an int. The parsed value itself is not
            // used.
            return int.TryParse(GetMailProperty("ActionId", mail), out actionId);
        }




        /// <summary>
        /// Build the attachment object.
        /// </summary>
        /// <param name="mailAttachment"></param>
        /// <param name="emailId"></param>
        /// <param name="uploadFieldName"></param>
        /// <param name="bodyFormat"></param>
        /// <returns></returns>
        public static Attachment BuildAttachment(Outlook.Attachment mailAttachment, string emailId, string uploadFieldName, Outlook.OlBodyFormat bodyFormat)
        {
            // Get the attachment content id for the mime_content_id field in the model
            var contentUid = mailAttachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001F") as string;
            // Both are 32-bit properties, so they come back as boxed ints and are converted, not unboxed.
            long attachmentMethod = Convert.ToInt64(mailAttachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x37050003"));
            long renderingPosition = Convert.ToInt64(mailAttachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x37140003"));

            var isInline = false;
            // Whether an attachment is inline depends on the body format. Rich text checks the
            // attachment method, HTML checks the rendering position, and plain text never treats
            // an attachment as inline.
            switch (bodyFormat)
            {
                case Outlook.OlBodyFormat.olFormatRichText:
                    isInline = attachmentMethod == 6L;
                    break;

                case Outlook.OlBodyFormat.olFormatHTML:
                    isInline = renderingPosition >= 4L;
                    break;

                case Outlook.OlBodyFormat.olFormatPlain:
                    break;
            }

            var attachment = new Attachment
            {
                email_id = emailId,
                content_disposition = isInline ? "inline" : "attachment",
                mime_content_id = contentUid,
                attachment_display_filename = mailAttachment.FileName,

                upload_field_name = uploadFieldName,
                old_nfs_path = "AttachmentIndex" + mailAttachment.Index
            };

            return attachment;
        }

        /// <summary>
        /// Build the new email object.
        /// </summary>
        /// <param name="mail">outlook email</param>
        /// <param name="actionId">the linked Fenvirex action id</param>
        /// <param name="emailId">the linked Fenvirex email id, if null the email is considered new</param>
        /// <returns></returns>
        public static Email BuildEmail(Outlook.MailItem mail, Direction direction, string actionId, string emailId = null)
        {
            var email = new Email();

            email.direction = direction == Direction.Inbound ? "I" : "O";
            email.status = direction == Direction.Inbound ? "Read" : "Sent";

            // The MessageId is outlook's unique message identifier
            var propertyAccessor = mail.PropertyAccessor;
            email.unique_message_id =
                propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x1035001F") as string;

            // Fetch standard email properties that are not part of the api model
            email.subject = mail.Subject;
            email.body_text = mail.Body;
            email.body_html = mail.HTMLBody;

            // A string that indicates the importance of the message.
            switch (mail.Importance)
            {
                case Outlook.OlImportance.olImportanceHigh:
                    email.priority = "High";
                    break;

                case Outlook.OlImportance.olImportanceLow:
                    email.priority = "Low";
                    break;

                // Any importance value other than high or low is sent as "Normal".
                default:
                case Outlook.OlImportance.olImportanceNormal:
                    email.priority = "Normal";
                    break;
            }


            // Sensitivity refers to the Outlook visibility option eg. Normal, Personal, Private and Confidential
            switch (mail.Sensitivity)
            {
                case Outlook.OlSensitivity.olConfidential:
                    email.sensitivity = "Company-Confidential";
                    break;

                case Outlook.OlSensitivity.olPersonal:
                    email.sensitivity = "Personal";
                    break;

                case Outlook.OlSensitivity.olPrivate:
                    email.sensitivity = "Private";
                    break;

                // Any sensitivity value not listed above is sent as "Normal".
                default:
                    email.sensitivity = "Normal";
                    break;
            }

            var sentOn = mail.SentOn;
            // A sent time with a year later than the current year is replaced by the current time.
            // An unsent mail can report a far-future SentOn value.
            if (sentOn.Year > DateTime.Now.Year)
            {
                email.sent_timestamp = TimeZoneInfo.ConvertTimeToUtc(DateTime.Now).ToString("u");
            }
            else
            {
                email.sent_timestamp = TimeZoneInfo.ConvertTimeToUtc(mail.SentOn).ToString("u");
            }
            // All timestamps are sent as UTC in the "u" format, for example 2020-01-31 09:15:00Z.
            email.received_timestamp = TimeZoneInfo.ConvertTimeToUtc(mail.ReceivedTime).ToString("u");

            email.email_from = GetSenderSmtpAddress(mail);
            email.email_to = BuildEmailList(mail, Outlook.OlMailRecipientType.olTo);
            email.email_cc = BuildEmailList(mail, Outlook.OlMailRecipientType.olCC);
            email.email_bcc = BuildEmailList(mail, Outlook.OlMailRecipientType.olBCC);

            email.email_delivered_to = TrueRecipient(mail);

            email.reply_to = BuildReplyRecipients(mail);

            email.read_confirmation_to = "";
            email.delivery_confirmation_to = "";

            // Associate the email with an Fenvirex action
            email.email_id = emailId;
            // Each email is linked to exactly one action, the one given by actionId.
            email.associations = new List<EmailAssociation>
            {
                new EmailAssociation(new Fenvirex.Api.Models.Action(actionId))
            };

            return email;
        }

        #region Api Email Helpers

        private static string BuildReplyRecipients(Outlook.MailItem mail)
        {
            var sb = new StringBuilder();
            var sep = "";

            foreach (Outlook.Recipient recipient in mail.ReplyRecipients)
            {
                sb.Append(sep).Append(FormatRecipient(recipient.Name, recipient.Address));
                sep = ",";
            }

            return sb.ToString();
        }

        private static string BuildEmailList(Outlook.MailItem mail, Outlook.OlMailRecipientType? type = null)
        {
            var sb = new StringBuilder();
            var sep = "";

            foreach (Outlook.Recipient recipient in mail.Recipients)
            {
                // With no type given, every recipient is included. Otherwise only recipients whose
                // Type matches the given one are listed.
                if (!type.HasValue || recipient.Type == (int)type)
                {
                    sb.Append(sep).Append(FormatRecipient(recipient.Name, recipient.Address));
                    sep = ",";
                }
            }

            return sb.ToString();
        }

        private static string TrueRecipient(Outlook.MailItem mail)
        {
            string trueRecipient = null;
            foreach (Outlook.Recipient recipient in mail.Recipients)
            {
                // The recipient whose EntryID matches ReceivedByEntryID is taken as the
                // delivered-to address. If none matches, the result is null, and if several match,
                // the last one wins.
                if (mail.ReceivedByEntryID == recipient.EntryID)
                {
                    trueRecipient = FormatRecipient(recipient.Name, recipient.Address);
                }
            }

            return trueRecipient;
        }

        private static string FormatRecipient(string name, string address)
        {
            // Produces the form "Name" <address>. Entries are joined by commas without spaces by
            // the list builders.
            return string.Format("\"{0}\" <{1}>", name, address);
        }

        private static string GetSenderSmtpAddress(Outlook.MailItem mail)
        {
            var PR_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
            string senderEmailAddress = null;

            if (mail == null)
            {
                throw new System.ArgumentNullException();
            }

            // Exchange senders do not expose an SMTP address directly. It is read from the
            // ExchangeUser for Exchange users, or from the address entry's SMTP property
            // otherwise, and the result can remain null.
            if (mail.SenderEmailType == "EX")
            {
                Outlook.AddressEntry sender = mail.Sender;

                if (sender != null)
                {
                    //Now we have an AddressEntry representing the Sender
                    if (sender.AddressEntryUserType == Outlook.OlAddressEntryUserType.olExchangeUserAddressEntry
                        || sender.AddressEntryUserType == Outlook.OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
                    {
                        //Use the ExchangeUser object PrimarySMTPAddress
                        Outlook.ExchangeUser exchUser = sender.GetExchangeUser();
                        if (exchUser != null)
                        {
                            senderEmailAddress = exchUser.PrimarySmtpAddress;
                        }
                    }
                    else
                    {
                        var propertyAccessor = sender.PropertyAccessor;
                        senderEmailAddress = propertyAccessor.GetProperty(PR_SMTP_ADDRESS) as string;
                    }
                }
            }
            else
            {
                // Non-Exchange senders already carry their SMTP address.
                senderEmailAddress = mail.SenderEmailAddress;
            }

            return senderEmailAddress;
        }

        /// <summary>
        /// Upload a new email and the associated attachments.
        /// </summary>
        /// <param name="mail"></param>
        /// <param name="actionId"></param>
        /// <param name="api"></param>
        public async static void UploadEmail(Outlook.MailItem mail, string actionId, FenvirexApiClient api)
        {
            // This is fire-and-forget: the result of UploadEmailAsync is discarded. Exceptions
            // inside it are caught there, so the caller only sees the message box on failure.
            await UploadEmailAsync(mail, actionId, api);
        }

        /// <summary>
        /// Upload a new email and the associated attachments.
        /// </summary>
        /// <param name="mail"></param>
        /// <param name="actionId"></param>
        /// <param name="api"></param>
        public async static Task<bool> UploadEmailAsync(Outlook.MailItem mail, string actionId, FenvirexApiClient api)
        {
            var isSuccessful = false;
            var areAttachmentsSuccessful = true;

            // Build Email object
            var folderName = "";
            var parentFolder = mail.Parent as Outlook.Folder;
            if (parentFolder != null)
            {
                folderName = parentFolder.Name;
                folderName = folderName.ToLower();
            }

            var sentFolderNames = new[] { "sent mail", "sent items" };
            // An unsent mail, or one found in a folder named "sent mail" or "sent items" in any
            // letter case, is treated as outbound. Everything else is inbound.
            var direction = !mail.Sent || sentFolderNames.Contains(folderName) ? Direction.Outbound : Direction.Inbound;

            // Get Attachment objects
            var attachments = mail.Attachments;
            var count = attachments.Count;

            string newEmailId = null;
            try
            {
                // Built inside the try: reading a property the mail lacks throws, and that ends in
                // the failure message below.
                var email = BuildEmail(mail, direction, actionId);

                // Attachment contains the data for the api and the filepath for the binary data
                var binaryAttachments = new Dictionary<string, byte[]>();
                var attachmentModels = new List<Attachment>();

                for (int i = 1; i <= count; i++)
                {
                    var mailAttachment = attachments[i];
                    var bodyFormat = mail.BodyFormat;
                    // The field name ties each model to its binary data. Because Outlook numbering
                    // starts at 1, the first attachment is "file1".
                    var field = "file" + i;
                    // The email id is passed as empty here because the email does not exist on the
                    // server yet. It is filled in on every model once the email upload returns an
                    // id.
                    var attachmentModel = BuildAttachment(mailAttachment, "", field, bodyFormat);
                    attachmentModels.Add(attachmentModel);

                    // store the attachment temporarily in a local directory to read its binary data
                    var dirPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Fenvirex\Office\Temp\";
                    if (!Directory.Exists(dirPath)) Directory.CreateDirectory(dirPath);

                    var baseDir = Path.GetFullPath(dirPath);
                    var filePath = Path.GetFullPath(Path.Combine(baseDir, Path.GetFileName(mailAttachment.FileName)));
                    // Rejects a file name that resolves outside the temp directory, or that
                    // resolves to the directory itself, for example an empty name.
                    if (!filePath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) || filePath.Length <= baseDir.Length)
                    {
                        throw new InvalidOperationException($"Invalid attachment file name: {mailAttachment.FileName}");
                    }
                    // Each attachment is written to disk, read back into memory and deleted again.
                    // The same file name is reused when two attachments share a name, because each
                    // copy is read before the next attachment is saved.
                    mailAttachment.SaveAsFile(filePath);

                    var fileStream = new FileStream(filePath, FileMode.Open);
                    var bytes = new byte[fileStream.Length];
                    fileStream.Read(bytes, 0, (int)fileStream.Length);
                    fileStream.Close();

                    File.Delete(filePath);

                    //Add the binary data with the upload field name as the key
                    binaryAttachments.Add(field, bytes);
                }

                // The email itself is uploaded before any attachment, because the attachments need
                // the new email id.
                var response = await api.UploadEmailAsync(email);

                EmailUploadResult emailResult = response.emails.FirstOrDefault();

                if (emailResult != null && emailResult.status == "Success")
                {
                    newEmailId = emailResult.email.email_id;
                }

                // Only a non-empty id returned with status "Success" marks the email as uploaded.
                // Storing this id is what IsEmailUploaded later checks.
                if (!string.IsNullOrEmpty(newEmailId))
                {
                    isSuccessful = true;

                    // Successfully uploaded email, save the properties and continue on to upload the attachments.
                    // An id that could not be saved on the mail fails the upload.
                    isSuccessful = MailHelper.SetMailProperty("FenviRexEmailId", newEmailId, mail);

                    if (attachmentModels.Count > 0)
                    {
                        foreach (Attachment anAttach in attachmentModels)
                        {
                            anAttach.email_id = newEmailId;
                        }

                        // Attachments are split into groups of twenty by list position: index 0 to
                        // 19 form batch 0, 20 to 39 batch 1, and so on. With 45 attachments this
                        // gives three batches of 20, 20 and 5.
                        var batches = attachmentModels.Select((s, i) => new { Value = s, Index = i })
                                                        .GroupBy(item => item.Index / 20, item => item.Value)
                                                        .ToList();

                        // The file data is grouped with the same index arithmetic as the models.
                        // Both collections were filled in the same loop and order, so batch n of
                        // files is expected to line up with batch n of models.
                        var fileBatches = binaryAttachments.Select((s, i) => new { Value = s, Index = i })
                                                        .GroupBy(item => item.Index / 20, item => item.Value)
                                                        .ToList();

                        var batchNum = 0;
                        while (batchNum < batches.Count())
                        {
                            // Each batch is sent on its own. A failed batch does not stop the
                            // later batches from being tried.
                            var uploadResponse = await api.UploadAttachmentsAsync(batches[batchNum].ToList(), fileBatches[batchNum].ToList());

                            // A batch counts as successful only if the response reports success
                            // and returns exactly one result per attachment sent in that batch.
                            // Otherwise no ids from that batch are saved on the mail.
                            if (uploadResponse != null && uploadResponse.status == "Success" && uploadResponse.email_attachments.Count == batches[batchNum].Count())
                            {
                                foreach (AttachmentResult attachment in uploadResponse.email_attachments)
                                {
                                    // old_nfs_path holds the "AttachmentIndex" plus index name set
                                    // in BuildAttachment, so each returned attachment id is stored
                                    // under a property named after its Outlook attachment index.
                                    var propName = attachment.email_attachment.old_nfs_path;
                                    MailHelper.SetMailProperty(propName, attachment.email_attachment.attachment_id, mail);
                                }
                            }
                            else
                            {
                                areAttachmentsSuccessful = false;
                            }

                            batchNum++;
                        }
                    }

                    
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error uploading email");
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                isSuccessful = false;
            }

            attachments = null;
            mail = null;
            
            if (isSuccessful && areAttachmentsSuccessful)
            {
                return true;
            }
        
            // Both a failed email upload and any failed attachment batch end here with the same
            // message. The email id may already have been saved on the mail at this point.
            MessageBox.Show("Email failed to upload correctly, please retry", "Email Upload Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);

            return false;
        }

        #endregion

        #region Local Helpers

        /// <summary>
        /// Save the details of the action into the email as custom properties
        /// </summary>
        /// <param name="avm"></param>
        /// <param name="mail"></param>
        public static void SetActionProperties(ActionListViewModel avm, Outlook.MailItem mail)
        {
            // Each property is set and saved separately, so a failure partway through can leave
            // only some of the action details on the mail.
            SetMailProperty("ActionId", avm.ActionId, mail);
            SetMailProperty("ActionName", avm.ActionName, mail);
            SetMailProperty("AssignedParticipantName", avm.AssignedParticipantName, mail);
            SetMailProperty("ActionTypeName", avm.ActionTypeName, mail);
        }

        #endregion
    }
}
