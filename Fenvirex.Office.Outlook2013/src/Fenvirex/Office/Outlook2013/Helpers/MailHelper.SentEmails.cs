/*
 * Reconciles sent Outlook mail in one folder against the current user's outgoing emails already
 * uploaded through the Fenvirex API, uploading attachments the server lacks. MatchSentEmails
 * fetches those emails for the check window and their attachments, groups the attachments per
 * email, then walks the folder's items and matches each unlinked item that has attachments by
 * sender, subject, sent time and To recipients. A single match with fewer server attachments than
 * local ones is passed to UploadAttachments. Results go into a folder model added to storeFolders
 * as Checked, Fixed or Manual, and progress and errors go to the view model. It returns true only
 * when both server queries succeed and the item walk ends, by completion or cancellation, without
 * an exception.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Fenvirex.Api.Rest.Core;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Outlook = Microsoft.Office.Interop.Outlook;
using Fenvirex.Office.Outlook2013.UI.ViewModels;
using Exception = System.Exception;

#endregion

using MessageBox = System.Windows.MessageBox;

namespace Fenvirex.Office.Outlook2013.Helpers
{
    public static partial class MailHelper
    {
        public static async Task<bool> MatchSentEmails(FenvirexApi api, AttachmentIntegrityCheckViewModel vm, Outlook.Folder folder, List<AttachmentIntegrityCheckFolderModel> storeFolders)
        {
            Fenvirex.Office.Common.Helpers.ErrorHelper.LogMessage("MailHelper.MatchSentEmails");

            var items = folder.Items;
            // The item count is read once, and the loop below runs to this value.
            var itemCount = items.Count;
            var success = false;
            vm.AddMessage("Checking sent mail in " + folder.Name);
            // The folder model is added to storeFolders before the try block, so the caller sees
            // this folder even when the check fails partway.
            var folderModel = new AttachmentIntegrityCheckFolderModel("Outgoing " + folder.FolderPath);
            storeFolders.Add(folderModel);
            try
            {
                // The bounds are exclusive and converted to UTC; the "u" format gives a sortable
                // "yyyy-MM-dd HH:mm:ssZ" string. Only outgoing emails ("O") created by the current
                // user are requested.
                var filter = "sentTimestamp > '" + TimeZoneInfo.ConvertTimeToUtc(attachmentCheckBoundary).ToString("u") + "' AND sentTimestamp < '" + TimeZoneInfo.ConvertTimeToUtc(attachmentCheckCutOff).ToString("u") + "' AND createdBy = '" + api.CurrentUser.UserId + "' AND direction = 'O'";
                // The filter is URI-escaped as a single query value. The cast uses "as", so a
                // result of any other type becomes null and takes the error branch below.
                var sentEmails = await api.Resources.Emails.GetAll(new Dictionary<string, string>() { { "filter", Uri.EscapeDataString(filter) }, { "include", "email" }, { "pageSize", "50" }, { "fields[emails]", "id,to,from,subject,sentTimestamp,createdBy" } }) as List<object>;
                if (sentEmails != null)
                {
                    // Every fetched server email id is marked as Checked, whether or not a
                    // matching Outlook item is found later.
                    var emailIdsChecked = sentEmails.Select(e => (string)((dynamic)e).id.ToString()).ToList();
                    folderModel.Checked.AddRange(emailIdsChecked);

                    vm.AddMessage(emailIdsChecked.Count + " uploaded sent emails found between " + attachmentCheckBoundary.ToShortDateString() + " and " + attachmentCheckCutOff.ToShortDateString() + " were found.");
                    var emailAttachments = await GetAttachments(vm, emailIdsChecked, api);

                    if (emailAttachments != null)
                    {
                        var emailAttachmentGroups = new List<Tuple<dynamic, List<dynamic>>>();
                        foreach (var email in sentEmails)
                        {
                            // Each server email is paired with the attachments whose email.id
                            // equals its id, compared as strings. Emails with no attachments get
                            // an empty list, which keeps them eligible for upload.
                            emailAttachmentGroups.Add(new Tuple<dynamic, List<dynamic>>(email, emailAttachments.Where(ea => string.Equals(((dynamic)ea).email.id.ToString(), ((dynamic)email).id.ToString())).ToList()));
                        }

                        vm.AddMessage("Checking attachments in " + folder.Name);
                        // Outlook collections are 1-based, so the index runs from 1 to itemCount
                        // inclusive.
                        for (int i = 1; i <= itemCount; i++)
                        {
                            if (vm.Cancelled)
                            {
                                // Cancelling stops the walk but still reaches success = true
                                // below.
                                break;
                            }
                                
                            // Items that are not MailItems cast to null and are skipped, but
                            // progress is still reported for them.
                            var mailItem = (items[i] as Outlook.MailItem);
                            await vm.UpdateState("Checking sent email attachments", folder.Name + " " + i + " / " + itemCount + " items");
                            if (mailItem != null)
                            {
                                var sentOn = mailItem.SentOn;
                                DateTime? receivedTime = null;
                                try
                                {
                                    receivedTime = mailItem.ReceivedTime; //can throw an exception if item was moved away (eg: deleted folder) during check
                                }
                                catch (Exception e)
                                {
                                    ErrorHelper.LogException(e, "Unable to get ReceivedTime for mail item");
                                }
                                // Items whose ReceivedTime could not be read, or that fall outside
                                // TimeWithinFixPeriod, are skipped without any record.
                                if (receivedTime != null && TimeWithinFixPeriod(receivedTime.Value))
                                {
                                    var emailId = GetEmailId(mailItem);
                                    // Only items for which GetEmailId returns null are matched
                                    // against the server emails.
                                    if (emailId == null)
                                    {
                                        var attachments = mailItem.Attachments;
                                        if (attachments.Count > 0) // no point checking items which have no attachments
                                        {
                                            var senderAddress = GetSenderSmtpAddress(mailItem);
                                            var subject = mailItem.Subject;
                                            // Sender and subject must be exactly equal; these
                                            // comparisons are evaluated dynamically against the
                                            // server fields.
                                            var matchingEmails = emailAttachmentGroups.Where(p => p.Item1.from == senderAddress)
                                                .Where(p => p.Item1.subject == subject).ToList();
                                            var matchedEmails = new List<Tuple<dynamic, List<dynamic>>>();
                                            foreach (var matchingEmail in matchingEmails)
                                            {
                                                DateTime matchingEmailSentOn;
                                                // A sentTimestamp that fails to parse makes that
                                                // candidate a non-match rather than an error.
                                                var parsedDateStatus = DateTime.TryParse(matchingEmail.Item1.sentTimestamp, out matchingEmailSentOn);
                                                // Sent times must be within five minutes in either
                                                // direction. For example, an Outlook SentOn of 10:00
                                                // matches a server time of 10:04 (4 minutes) but not
                                                // 10:06 (6 minutes).
                                                var matchStatus = (parsedDateStatus && (Math.Abs((sentOn - matchingEmailSentOn).TotalMinutes) <= 5));
                                                if (matchStatus)
                                                {
                                                    //check recipients match too
                                                    var recipients = mailItem.Recipients;
                                                    var recipentMatchStatus = true;
                                                    // Every To recipient must appear in the server "to"
                                                    // string. CC and BCC recipients are ignored, and a
                                                    // single miss rejects the candidate.
                                                    for (int j = 1; j <= recipients.Count; j++)
                                                    {
                                                        var mailRecipientRecord = recipients[j];
                                                        if (mailRecipientRecord.Type == (int)Outlook.OlMailRecipientType.olTo) //only checking To
                                                        {
                                                            var address = GetSmtpAddress(mailRecipientRecord.AddressEntry);
                                                            // The resolved SMTP address is preferred. The raw
                                                            // recipient Address is used only when GetSmtpAddress
                                                            // returns null or empty.
                                                            var mailRecipientAddress = string.IsNullOrEmpty(address) ? mailRecipientRecord.Address : address;
                                                            // This is a substring test on the whole "to" string,
                                                            // not a comparison with individual addresses.
                                                            if (!((string)matchingEmail.Item1.to).Contains(mailRecipientAddress))
                                                            {
                                                                recipentMatchStatus = false;
                                                            }
                                                        }
                                                        // Drops the local reference to the recipient object
                                                        // before the next iteration.
                                                        mailRecipientRecord = null;
                                                    }

                                                    if (recipentMatchStatus)
                                                    {
                                                        matchedEmails.Add(matchingEmail);
                                                    }

                                                    recipients = null;
                                                }
                                            }

                                            // Zero matches leave the item unrecorded, one match
                                            // allows an upload, and more than one is sent for
                                            // manual handling below.
                                            if (matchedEmails.Count == 1)
                                            {
                                                //with 1 match for email metadata, can proceed to try uploading attachments
                                                var matchedEmail = matchedEmails.Single();
                                                // The decision uses counts only. For example, 1
                                                // attachment on the server and 3 on the item
                                                // triggers an upload. With 3 and 3 nothing is
                                                // uploaded, and the email stays recorded only as
                                                // Checked.
                                                if (matchedEmail.Item2.Count() < attachments.Count) //if already all uploaded, no need to complete upload, but still record as Checked
                                                {
                                                    // emailId is assigned here only so that it can be
                                                    // passed to UploadAttachments and used in the
                                                    // messages and records.
                                                    emailId = matchedEmail.Item1.id.ToString();
                                                    var attachmentUploadComplete = await UploadAttachments(mailItem, api, emailId, matchedEmail.Item2, vm);
                                                    if (attachmentUploadComplete)
                                                    {
                                                        vm.AddMessage("Attachments uploaded for sent email " + emailId);
                                                        folderModel.Fixed.Add(emailId);
                                                    }
                                                    else
                                                    {
                                                        vm.AddMessage("Failed to upload attachments for sent email " + emailId);
                                                        // Failed uploads are described by time, sender,
                                                        // subject and id so that they can be fixed by hand.
                                                        var mailItemString = "Time: " + sentOn + " | Sender: " + senderAddress + " | Subject: " + mailItem.Subject + " | emailId: " + emailId;
                                                        vm.AddMessage(mailItemString);
                                                        folderModel.Manual.Add(mailItemString);
                                                    }
                                                }
                                            }
                                            else if(matchedEmails.Any())
                                            {
                                                // All matching ids are joined with commas, so the
                                                // manual entry lists every candidate.
                                                var matchedEmailIds = matchedEmails.Select(e => (string)e.Item1.id.ToString());
                                                var matchedEmailIdList = string.Join(",", matchedEmailIds);
                                                vm.AddMessage("Multiple sent email matches found for mailitem: " + matchedEmailIdList);
                                                var mailItemString = "Time: " + sentOn + " | Sender: " + senderAddress + " | Subject: " + mailItem.Subject + " | emailIds: " + matchedEmailIdList;
                                                folderModel.Manual.Add(mailItemString);
                                            }
                                        }
                                    }
                                }
                            }    
                        }

                        // Manual can hold both failed uploads and ambiguous matches, so this count
                        // covers both.
                        if (folderModel.Manual.Any())
                        { vm.AddMessage("Attachment upload not completed for " + folderModel.Manual.Count + " sent emails"); }
                        // Success means the check completed; it does not mean every attachment was
                        // uploaded.
                        success = true;
                    }
                    else
                    {
                        // GetAttachments returned null, so no items are walked and the method
                        // returns false.
                        vm.AddError("Error retrieving sent email attachments from Fenvirex");
                    }
                }
                else
                {
                    vm.AddError("Error retrieving sent emails from Fenvirex");
                }
            }
            catch (Exception e)
            {
                vm.AddError("Error checking sent mail");
                ErrorHelper.LogException(e, "Error checking sent emails");
            }

            return success;
        }
    }
}
