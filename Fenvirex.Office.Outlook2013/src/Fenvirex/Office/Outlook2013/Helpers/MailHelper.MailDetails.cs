using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Microsoft.Office.Interop.Outlook;

namespace Fenvirex.Office.Outlook2013.Helpers
{
    public static partial class MailHelper
    {
        /// <summary>
        /// Check if mail item time is within fix period.
        /// </summary>
        /// <param name="time">the mail item's time</param>
        /// <returns></returns>
        private static bool TimeWithinFixPeriod(DateTime time)
        {
            // mail sent before check boundary, no need to check
            if (DateTime.Compare(time, attachmentCheckBoundary) < 0)
            {
                // The lower bound is exclusive: a time before the boundary is outside the period.
                return false;
            }
            // mail sent after check boundary and before cut off date, within fix period
            if (DateTime.Compare(time, attachmentCheckCutOff) <= 0)
            {
                // The cut-off is inclusive: a time equal to it still counts as within the period.
                return true;
            }
            // mail sent after cut off date, no need to check
            return false;
        }

        private static DateTime attachmentCheckBoundary = new DateTime(2015, 8, 31);

        private static DateTime attachmentCheckCutOff = new DateTime(2015, 12, 31);

        /// <summary>
        /// Get email Id in FenviRex stored in the mail item.
        /// Though the email id should be passed as an integer, we convert it 
        /// to string to conform to the API specification.
        /// </summary>
        /// <param name="mail">the mail item</param>
        /// <returns>the email id as string</returns>
        public static string GetEmailId(MailItem mail)
        {
            int id;
            // Only values that parse as an int are returned. A missing or non-numeric property
            // gives null, and the parsed value is re-rendered, so " 42" comes back as "42".
            if (int.TryParse(GetMailProperty("FenviRexEmailId", mail), out id))
            {
                return id.ToString();
            }
            return null;
        }

        /// <summary>
        /// Get action id in FenviRex stored in the mail item.
        /// Though the action id should be passed as an integer, we convert it 
        /// to string to conform to the API specification.
        /// </summary>
        /// <param name="mail">the mail item</param>
        /// <returns>the action id as string</returns>
        private static string GetActionId(MailItem mail)
        {
            int id;
            // Same rule as GetEmailId: a non-integer or missing ActionId property yields null.
            if (int.TryParse(GetMailProperty("ActionId", mail), out id))
            {
                return id.ToString();
            }
            return null;
        }

        /// <summary>
        /// Parse recipients and build a string containing a list of employs separated with <c>,</c>.
        /// </summary>
        /// <param name="mail">the mail item</param>
        /// <param name="type">the type of recipients to parse, either <c>To</c> or <c>Cc</c></param>
        /// <param name="stripNameQuotes">strip the quotes around the name, default to <c>false</c></param>
        /// <returns>a list of recipient names and email addresses</returns>
        private static string BuildEmailList(MailItem mail, OlMailRecipientType? type = null,
            bool stripNameQuotes = false)
        {
            var builder = new StringBuilder();
            var separator = "";
            var recipients = mail.Recipients;
            // Outlook collections are 1-based, so the loop runs from 1 to Count inclusive.
            for (var i = 1; i <= recipients.Count; i++)
            {
                var recipient = recipients[i];
                // A null type means every recipient is included, whatever its To, Cc or Bcc type.
                if (type == null || recipient.Type == (int) type)
                {
                    var emailAddress = GetSmtpAddress(recipient.AddressEntry);
                    var emailName = recipient.Name;
                    if (stripNameQuotes)
                    {
                        // Only single quotes are trimmed from the name, and only at its ends.
                        emailName = emailName.Trim('\'');
                    }
                    builder.Append(separator)
                        .Append(FormatRecipient(
                            emailName,
                            string.IsNullOrEmpty(emailAddress) ? recipient.Address : emailAddress));
                    // The separator becomes a comma only after the first appended entry, so the
                    // list has no leading comma. With no matching recipients the result is an
                    // empty string.
                    separator = ",";
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Format name and email address in the format of
        /// <code>"display name" &lt;email@domain&gt;</code>
        /// </summary>
        /// <param name="name">the name</param>
        /// <param name="address">the email address</param>
        /// <returns></returns>
        private static string FormatRecipient(string name, string address)
        {
            return string.Format("\"{0}\" <{1}>", name, address);
        }

        /// <summary>
        /// Get the SMTP address for sender of the mail item.
        /// </summary>
        /// <param name="mail">the mail</param>
        /// <returns>email address of the sender</returns>
        private static string GetSenderSmtpAddress(MailItem mail)
        {
            string addr = null;
            if (mail == null) throw new ArgumentNullException();
            // Exchange senders may carry an Exchange-style SenderEmailAddress, so the SMTP form is
            // looked up through mail.Sender first. Other sender types use SenderEmailAddress as it
            // stands.
            if (mail.SenderEmailType == "EX")
            {
                var sender = mail.Sender;
                if (sender != null)
                {
                    var exchangeAddr = GetSmtpAddress(sender);
                    // An empty resolved address falls back to SenderEmailAddress, so the result is
                    // null only when Outlook gives no sender address at all.
                    addr = string.IsNullOrEmpty(exchangeAddr) ? mail.SenderEmailAddress : exchangeAddr;
                }
                else
                {
                    addr = mail.SenderEmailAddress;
                }
            }
            else
            {
                addr = mail.SenderEmailAddress;
            }
            return addr;
        }

        /// <summary>
        /// Get the SMTP address for the AddressEntry.
        /// </summary>
        /// <param name="entry">the AddressEntry</param>
        /// <returns>the SMTP address</returns>
        private static string GetSmtpAddress(AddressEntry entry)
        {
            string addr = null;
            if (entry != null)
            {
                try
                {
                    // Only Exchange ("EX") entries need resolving; any other entry type already
                    // carries a usable address in entry.Address.
                    if (entry.Type == "EX")
                    {
                        if (entry.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry ||
                            entry.AddressEntryUserType ==
                            OlAddressEntryUserType.olExchangeRemoteUserAddressEntry)
                        {
                            // GetExchangeUser can return null for an Exchange user entry, so
                            // entry.Address is the fallback.
                            var exchUser = entry.GetExchangeUser();
                            if (exchUser != null)
                            {
                                addr = exchUser.PrimarySmtpAddress;
                            }
                            else
                            {
                                addr = entry.Address;
                            }
                        }
                        else if (entry.AddressEntryUserType == OlAddressEntryUserType.olSmtpAddressEntry)
                        {
                            addr = entry.Address;
                        }
                        else
                        {
                            // A failure reading the property through PropertyAccessor is logged
                            // and falls back to entry.Address, so this path returns the raw
                            // Exchange address rather than throwing.
                            try
                            {
                                var propertySmtpAddr =
                                    entry.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x39FE001E") as string;
                                // An empty or missing property value counts as absent and falls
                                // back to entry.Address.
                                addr = (string.IsNullOrEmpty(propertySmtpAddr)) ? entry.Address : propertySmtpAddr;
                            }
                            catch (System.Exception e)
                            {
                                ErrorHelper.LogException(e,
                                    "Error retrieving PrSmtpAddress property from entry");
                                addr = entry.Address;
                            }
                        }
                    }
                    else
                    {
                        addr = entry.Address;
                    }
                }
                catch (System.Exception e)
                {
                    ErrorHelper.LogException(e, "Error retrieving SMTP Address from entry");
                    addr = entry.Address;
                }
            }
            return addr;
        }

        /// <summary>
        /// Build an object conforming to API specification for attachment.
        /// </summary>
        /// <param name="fileId">file Id</param>
        /// <param name="emailId">email Id</param>
        /// <param name="bodyFormat">body format</param>
        /// <param name="prAttachContentId">pr attach content id</param>
        /// <param name="prAttachMethod">pr attach method</param>
        /// <param name="prAttachFlags">pr attach flags</param>
        /// <param name="index">index</param>
        /// <param name="fileName">file name</param>
        /// <returns></returns>
        private static dynamic BuildAttachment(
            string fileId,
            string emailId,
            OlBodyFormat bodyFormat,
            string prAttachContentId,
            long prAttachMethod,
            long prAttachFlags,
            string index,
            string fileName)
        {
            var isInline = false;

            // Inline detection depends on the body format. Rich text checks the attach method,
            // HTML checks the attach flags, and plain text never marks an attachment inline.
            switch (bodyFormat)
            {
                case OlBodyFormat.olFormatRichText:
                    isInline = prAttachMethod == 6;
                    break;
                case OlBodyFormat.olFormatHTML:
                    isInline = prAttachFlags >= 4;
                    break;
                case OlBodyFormat.olFormatPlain:
                    break;
            }

            // The fields MailWrapper's upload writes: the file joins file id and file name with
            // ';'. For example, file id "12" and name "a.pdf" give "12;a.pdf", and index "3"
            // becomes "AttachmentIndex3".
            return new
            {
                contentDisposition = isInline ? "inline" : "attachment",
                mimeContentId = prAttachContentId,
                displayName = fileName,
                oldNfsPath = "AttachmentIndex" + index,
                file = fileId + ";" + fileName,
                email = new
                {
                    id = emailId
                }
            };
        }
    }
}
