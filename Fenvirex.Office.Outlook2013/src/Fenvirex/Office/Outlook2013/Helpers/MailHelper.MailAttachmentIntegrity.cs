using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Outlook2013.UI.ViewModels;
using Fenvirex.Office.Outlook2013.UI.Window;
using Fenvirex.Office.Outlook2013.ViewModel;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace Fenvirex.Office.Outlook2013.Helpers
{
    public static partial class MailHelper
    {
        private const string HIDE_ATTACHMENT_MARKER = "urn:schemas:mailheader:X-MS-Exchange-Organization-Untrusted";

        /// <summary>
        /// This will check the integrity of an attachment and return true if it has been checked for saving.
        /// </summary>
        /// <param name="mail">The mail to check.</param>
        /// <param name="vm">The viewmodel to make the window data bind with.</param>
        /// <param name="emailId">The email ID to check against if this mail has already been verified.</param>
        /// <param name="api">The API to call out to in the event of a required ASAPI upload.</param>
        /// <param name="existingAttachments">The existing attachments to check against.</param>
        /// <returns>True to proceed to save, false otherwise.</returns>
        public static async Task<bool> CheckMailAttachmentIntegrity(MailItem mail, AttachmentIntegrityCheckViewModel vm, string emailId, FenvirexApi api, List<object> existingAttachments)
        {
            // first check the mail and see if we actually have to worry about any attachments.
            if (mail.Attachments.Count == 0)
            {
                return true;
            }

            // check the LastModificationTime, which is the closest role I can find to identify
            // whether or not the email has been modified since last attempting to save.
            if (emailId == (mail.GetFolderPath() + ":" + mail.EntryID + "-" + mail.LastModificationTime))
            {
                return true;
            }

            const string flagName = "WroteAttachmentsToNfs";
            const string systemNfsPathProp = "urn:schemas:httpmail:x-asfolder-systemnfspath";
            var hasEmailRetainedEntry = false;

            // The check below operates quickly, but is less foolproof.
            try
            {
                var existingRetainedMailIds = vm.RetainedEmailAttachmentsToIntegrityDictonary.Keys.ToArray();
                foreach (var retainedMailId in existingRetainedMailIds)
                {
                    // The whole key is compared with the mail as it is now, modification time
                    // included, so a mail changed since its entry was retained is checked again.
                    if (retainedMailId != mail.GetFolderPath() + ":" + mail.EntryID + "-" + mail.LastModificationTime) continue;
                    hasEmailRetainedEntry = true;
                    break;
                }
            }
            catch (Exception) {}

            if (hasEmailRetainedEntry)
            {
                return true;
            }

            // Create the dictionary here to hold our attachments.
            var attachmentsToProcess = new Dictionary<string, byte[]>();

            // save each attachment to a bytearray so we can store it and act on it later.
            for (var i = mail.Attachments.Count; i >= 1; i--)
            {
                try
                {
                    // we need to check each attachment to see if it has our ASAPI flag...
                    // this flag dictates what happens when we send
                    var attachment = mail.Attachments[i];
                    PropertyAccessor propertyAccessor = null;

                    try
                    {
                        propertyAccessor = attachment.PropertyAccessor;
                        // A new attachment does not carry the marker yet; a missing property
                        // reads as null, which counts as not handled.
                        var handled = (bool?)GetPropertyOrNull(propertyAccessor, HIDE_ATTACHMENT_MARKER) == true;
                        // True means an earlier pass already handled this attachment, because the
                        // marker is set below.
                        if (handled)
                        {
                            continue;
                        }

                        var fileName = attachment.FileName;
                        // This fixes the current index so the lambda below sees this attachment's
                        // position rather than the changing loop variable.
                        var index = i;

                        // By De Morgan's law, the attachment is collected when
                        // WroteAttachmentsToNfs is set. It is also collected when both of these
                        // hold: an existing attachment has the same display name and oldNfsPath
                        // "AttachmentIndex" plus the index (for example "AttachmentIndex3"), and
                        // the system NFS path property is non-null.
                        if (!(GetPropertyOrNull(propertyAccessor, flagName) == null && (!existingAttachments.Any((dynamic att) => att.displayName == fileName && att.oldNfsPath == "AttachmentIndex" + index) ||
                            GetPropertyOrNull(propertyAccessor, systemNfsPathProp) == null)))
                        {
                            // Dictionary.Add throws on a second attachment with the same file
                            // name. That attachment is then recorded as errored and logged.
                            attachmentsToProcess.Add(attachment.FileName, (byte[])attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x37010102"));
                        }
                        try
                        {
                            // This marks the attachment as handled so later passes skip it, even
                            // when it was not collected. A failure to set it is ignored.
                            propertyAccessor.SetProperty(HIDE_ATTACHMENT_MARKER, true);
                        }
                        catch (Exception)
                        { }
                    }
                    catch (Exception e)
                    {
                        // The error is recorded for the window and then rethrown, so the outer
                        // handler logs it and the loop continues.
                        vm.ErroredAttachments.Add(new ErroredAttachmentViewModel { File = attachment, ErrorMessage = e.Message });

                        throw;
                    }
                }
                catch(Exception e)
                {
                    // just keep going.
                    ApplicationState.ExceptionHandler(e);
                }
            }

            // Diagnostics are written only when at least one attachment was collected.
            if (attachmentsToProcess.Any())
            {
                var emailInfo = "";
                var environmentInfo = "";

                var outlook = new OutlookEnvironment();
                emailInfo = String.Concat(emailInfo, "EntryId: ", mail.EntryID, "\n");
                emailInfo = String.Concat(emailInfo, "\t ConversationId: ", mail.ConversationID, "\n");
                emailInfo = String.Concat(emailInfo, "\t Attachment Count: ", attachmentsToProcess?.Count ?? 0, "\n");
                emailInfo = String.Concat(emailInfo, "\t Has Fenvirex Flag: ", attachmentsToProcess.Any(), "\n");
                emailInfo = String.Concat(emailInfo, "^-----------------\n");

                environmentInfo = String.Concat(environmentInfo, "IsLoggedInToFenvirex: ", outlook.asSession.IsLoggedIn(), "\n");
                environmentInfo = String.Concat(environmentInfo, "\t OfficeVersion: ", outlook.GetOfficeVerion(), "\n");
                environmentInfo = String.Concat(environmentInfo, "\t OfficeBitVersion: ", outlook.GetOfficeBitVersion(), "\n");
                environmentInfo = String.Concat(environmentInfo, "^-----------------\n");

                ApplicationState.DebugHandler(String.Concat("Attempting to cache email locally...\n",
                                    "---- Mail Info ----------\n",
                                    emailInfo,
                                    "---- Environment Info ---\n",
                                    environmentInfo
                                    ));
            }


            // The key format matches the check above, so an unchanged mail returns early next
            // time.
            var localMailId = mail.GetFolderPath() + ":" + mail.EntryID + "-" + mail.LastModificationTime;

            // add to the viewmodel
            vm.RetainedEmailAttachmentsToIntegrityDictonary.Add(localMailId, attachmentsToProcess);
            return true;
        }

        /// <summary>
        /// The value of an attachment's property, or null when the attachment does not carry it
        /// (Outlook throws on reading a missing property).
        /// </summary>
        private static object GetPropertyOrNull(PropertyAccessor propertyAccessor, string name)
        {
            try
            {
                return propertyAccessor.GetProperty(name);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
