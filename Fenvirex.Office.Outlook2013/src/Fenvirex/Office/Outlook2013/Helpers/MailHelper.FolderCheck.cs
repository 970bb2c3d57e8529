/*
 * Walks an Outlook folder and then, recursively, each of its child folders, looking for mail items
 * received within the fix period that match a known email/action association but have fewer
 * recorded attachments than they actually hold, and uploads their attachments. Progress and
 * messages go to the view model. Per-folder outcomes are written into folder models in the shared
 * storeFolders list, which every recursive call receives and extends. The returned list holds the
 * ids of emails whose upload succeeded, including those from subfolders. Setting Cancelled on the
 * view model stops both the item loop and the subfolder loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Outlook = Microsoft.Office.Interop.Outlook;
using Fenvirex.Office.Common.Models;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Outlook2013.UI;
using Fenvirex.Office.Outlook2013.UI.ViewModels;

namespace Fenvirex.Office.Outlook2013.Helpers {
    public static partial class MailHelper {
        private static async Task<List<string>> CheckAttachmentsUploaded(Outlook.Folder folder, List<Tuple<dynamic, string>> emailAttachments, List<dynamic> associations, FenvirexApi api, AttachmentIntegrityCheckViewModel vm, List<AttachmentIntegrityCheckFolderModel> storeFolders) {
            Outlook.MailItem mailItem = null;
            Outlook.Attachments attachments = null;

            Outlook.Items items = folder.Items;
            int itemCount = items.Count;

            Outlook.Folders childFolders = folder.Folders;
            int childFoldersCount = childFolders.Count;

            List<string> emails = new List<string>();
            List<string> failedEmails = new List<string>();

            string currentUserId = api.CurrentUser.UserId;

            vm.AddMessage("Checking attachments in " + folder.Name);

            string folderName = folder.FolderPath;
            // Folder models are matched by full FolderPath, so an existing entry is reused and
            // extended. A new one is added to the shared list so the caller and later recursive
            // calls see it.
            var folderModel = storeFolders.FirstOrDefault(fm => fm.Name == folderName);
            if (folderModel == null) //isn't in error, need to create new folder tree object
            {
                folderModel = new AttachmentIntegrityCheckFolderModel(folder.FolderPath);
                storeFolders.Add(folderModel);
            }

            //process emails in current folder
            for (int i = 1; i <= itemCount; i++) {
                if (vm.Cancelled) {
                    break;
                }
                // Outlook collections are indexed from 1. Items that are not mail items become
                // null through the cast and are skipped.
                mailItem = items[i] as Microsoft.Office.Interop.Outlook.MailItem;
                await vm.UpdateState("Checking email attachments", $"{folder.Name} {i} / {itemCount} items");
                if (mailItem != null) {

                    DateTime? receivedTime = null;
                    // Reading ReceivedTime can throw. The error is logged and receivedTime stays
                    // null, so the item is skipped by the period check below.
                    try {
                        receivedTime = mailItem.ReceivedTime;
                    }
                    catch (Exception e) {
                        ErrorHelper.LogException(e, "Unable to get ReceivedTime for mail item");
                    }

                    //check time is within fix time period
                    if (receivedTime.HasValue && TimeWithinFixPeriod(receivedTime.Value)) {
                        //check whether attachments already uploaded
                        string emailId = GetEmailId(mailItem);
                        // Both ids are required, and an association must match the email id and
                        // the action id together before the attachments are examined.
                        string actionId = GetActionId(mailItem);
                        //check email is associated with an action we know about
                        if (emailId != null && actionId != null && associations.Any(assoc => string.Equals(assoc.links.email, emailId) && string.Equals(assoc.links.action, actionId))) {
                            attachments = mailItem.Attachments;
                            if (attachments.Count > 0) {
                                // Only attachment records for this email id and action that were
                                // created by the current user are counted, so records made by
                                // other users do not count as already uploaded.
                                var emailAttachmentsForItem = emailAttachments.Where(ea => string.Equals(ea.Item1.email.id.ToString(), emailId) && actionId == ea.Item2 && ea.Item1.email.links.createdBy == currentUserId).Select(ea => ea.Item1).ToList();
                                // For example, a mail holding 3 attachments with 2 matching
                                // records gives 2 < 3 and triggers an upload. With 3 or more
                                // records the item is left alone.
                                if (emailAttachmentsForItem.Count < attachments.Count) { //could be >
                                    //call upload function
                                    bool uploaded = await UploadAttachments(mailItem, api, emailId, emailAttachmentsForItem, vm);
                                    if (uploaded) {
                                        vm.AddMessage($"Attachments uploaded for email {emailId}");
                                        emails.Add(emailId);
                                        folderModel.Fixed.Add(emailId);
                                    }
                                    else {
                                        vm.AddMessage($"Failed to upload attachments for email {emailId}");
                                        // failedEmails is used only for the summary count for this
                                        // folder. The readable details go into the folder model's
                                        // Manual list for follow-up.
                                        failedEmails.Add(emailId);

                                        string sender = GetSenderSmtpAddress(mailItem);
                                        string failedMail = "Time: " + receivedTime.Value + " | Sender: " + sender + " | Subject: " +
                                            mailItem.Subject + " | emailId: " + emailId;
                                        folderModel.Manual.Add(failedMail);
                                        vm.AddMessage(failedMail);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //check email attachments for any child folders too
            for (int i = 1; i <= childFoldersCount; i++) {
                if (vm.Cancelled) {
                    break;
                }
                // The same association, attachment and folder-model lists are passed down.
                // Successful ids from the subfolder are merged into this result, but subfolder
                // failures are not added to this folder's failure count.
                var subEmails = await CheckAttachmentsUploaded(childFolders[i] as Outlook.Folder, emailAttachments, associations, api, vm, storeFolders);
                emails.AddRange(subEmails);
            }

            if (failedEmails.Any()) {
                vm.AddMessage($"Attachment upload failed for {failedEmails.Count} emails");
            }

            //clean up
            attachments = null;
            folder = null;

            // Holds only ids whose upload reported success, from this folder and all of its
            // visited subfolders.
            return emails;
        }
    }
}
