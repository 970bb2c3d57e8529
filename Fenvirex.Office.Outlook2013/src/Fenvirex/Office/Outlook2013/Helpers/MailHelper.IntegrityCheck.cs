/*
 * Runs an attachment integrity check across each open Outlook store and reports progress and
 * results through the view model. For each store it first matches sent items against the server,
 * then gathers uploaded emails with attachments from the store's folder tree. It then queries the
 * server in batches of 15 for those emails' attachments and action associations, and passes the
 * pairings to CheckAttachmentsUploaded. Each store's folder results go into a list registered in
 * vm.StoreResults before any folder work, so the helpers fill it in place. The method returns
 * false on a failed sent-items match, a server error, cancellation or any exception that reaches
 * the outer catch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Fenvirex.Api.Rest.Core;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Api.Resources;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Outlook2013.UI.ViewModels;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using OlBodyFormat = Microsoft.Office.Interop.Outlook.OlBodyFormat;
using ProgressBar = System.Windows.Controls.ProgressBar;

namespace Fenvirex.Office.Outlook2013.Helpers
{
    public static partial class MailHelper
    {
        
        public static async Task<bool> AttachmentIntegrityCheck(AttachmentIntegrityCheckViewModel vm, FenvirexApi api)
        {
            ErrorHelper.LogMessage("MailHelper.AttachmentIntegrityCheck");
            // Starts true and is only ever cleared, so one failing store makes the whole run
            // report failure.
            var success = true;
            try
            {
                await vm.UpdateState("Searching folders");

                var stores = Globals.ThisAddIn.Application.Session.Stores;
                vm.AddMessage($"{stores.Count} stores to check");

                // Outlook's Stores collection is indexed from 1, so the loop runs from 1 to Count
                // inclusive.
                for (var i = 1; i <= stores.Count; i++)
                {
                    var emails = new List<Tuple<string, string>>();

                    var store = stores[i];

                    var folderResults =
                        new List<AttachmentIntegrityCheckFolderModel>();

                    // A null or closed store is skipped before anything is registered, so it gets
                    // no entry in StoreResults.
                    if (store == null || !store.IsOpen)
                        continue;

                    // The index prefix keeps the keys distinct when two stores share a display
                    // name. The list is shared with the helpers below, which add their findings to
                    // it.
                    vm.StoreResults.Add($"{i} {store.DisplayName}", folderResults);

                    var rootFolder = store.GetRootFolder() as Folder;
                    if (rootFolder == null)
                    {
                        vm.AddMessage($"Failed to find root folder for store {store.DisplayName}");
                    }
                    else
                    {
                        vm.AddMessage($"Searching store {store.DisplayName}");

                        try
                        {
                            var sentMailFolder = store.GetDefaultFolder(OlDefaultFolders.olFolderSentMail) as Folder;

                            if (sentMailFolder != null)
                            {
                                // A false result breaks out of the store loop entirely, not just
                                // this store, so later stores are not checked at all.
                                var result = await MatchSentEmails(api, vm, sentMailFolder, folderResults);

                                if (!result)
                                {
                                    success = false;
                                    break;
                                }
                            }
                            else
                            {
                                vm.AddMessage($"Could not find sent items folder for store");
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorHelper.LogException(ex, "Error checking sent items");
                            vm.AddMessage($"Unable to check sent items folder for store {store.DisplayName}");
                        }

                        var uploadedEmails = await GetUploadedEmailsWithAttachments(rootFolder, vm, folderResults);
                        // Emails are only collected when the root folder was found, so a store
                        // without one always takes the "none found" branch below.
                        emails.AddRange(uploadedEmails);
                    }

                    // Cancellation is checked only after a store's folder search, so a cancel
                    // during that search still lets the search finish.
                    if (vm.Cancelled)
                        break;

                    
                    if (emails.Any())
                    {
                        vm.AddMessage($"{emails.Count} uploaded emails with attachments received between {attachmentCheckBoundary.ToShortDateString()} and {attachmentCheckCutOff.ToShortDateString()} were found.");
                        
                        await vm.UpdateState("Retrieving attachments from server");

                        var allAttachments = new List<dynamic>();
                        var allAssociations = new List<dynamic>();

                        var attachmentAssociations = new List<Tuple<object, string>>();

                        var hasError = false;

                        //we send requests in batches of 15 emails
                        var batchCount = emails.Count / 15;

                        if (emails.Count % 15 > 0)
                            batchCount += 1;
                        
                        var filter = "";
                        for (int j = 0; j < batchCount; j++)
                        {
                            if (vm.Cancelled)
                                break;
                            
                            var skip = j * 15;
                            
                            var batch = emails.Skip(skip).Take(15);

                            // The filter limits results to records created by the current user and
                            // to the batch's email ids taken from Item1, each quoted and
                            // comma-separated.
                            filter = $"email.createdBy = '{api.CurrentUser.UserId}' AND email in (" + string.Join(",", batch.Select(e => $"'{e.Item1}'")) + ")";
                            
                            var attachments = await api.Resources.Attachments.GetAll(
                                new Dictionary<string, string>()
                            {
                                {"filter", filter},
                                {"include", "email"},
                                {"pageSize", "50"},
                                {"fields[emails]", "id,to,from,subject,sentTimestamp,createdBy"},
                            });
                            // A null response aborts the remaining batches and marks the store as
                            // failed. Attachments gathered from earlier batches are then left
                            // unused.
                            if (attachments != null)
                            {
                                allAttachments.AddRange(attachments);
                            }
                            else
                            {
                                hasError = true;
                                vm.AddError("Error retrieving email attachments from fenvirex");
                                break;
                            }

                            var emailActions = await api.Resources.EmailAssociations.GetAll(
                                new Dictionary<string, string>()
                            {
                                {"filter", filter},
                                {"include", "email, action"},
                                {"pageSize", "50"},
                                {"fields[emails]", "id,to,from,subject,sentTimestamp,createdBy"},
                            });
                            if (emailActions != null)
                            {
                                allAssociations.AddRange(emailActions);
                            }
                            else
                            {
                                hasError = true;
                                vm.AddError("Error retrieving associated actions from fenvirex");
                                break;
                            }

                            // Only this batch's associations are paired, so each one is added
                            // once; its email's attachments came in the same batch.
                            foreach (var association in emailActions)
                            {
                                // Both values are read dynamically from the server response, so a
                                // missing member would only fail at run time and be caught by the
                                // outer handler.
                                var emailId = association.email.id;
                                var actionId = association.links.action;
                                
                                // Searches the attachments from all batches so far, and pairs each
                                // attachment found with this association's action id.
                                List<dynamic> emailAttachments = allAttachments.Where(a => a.email.id == emailId).ToList();
                                
                                if(emailAttachments.Any())
                                    attachmentAssociations.AddRange(emailAttachments.Select(attachment => new Tuple<object, string>(attachment, actionId)));
                            }
                            filter = null;
                        }
                        
                        // Cancellation and errors skip CheckAttachmentsUploaded for this store,
                        // but neither one breaks out of the store loop here.
                        if (vm.Cancelled)
                        {
                            success = false;
                        }
                        else if (hasError)
                        {
                            success = false;
                        }
                        else if (rootFolder == null) //this won't happen
                        {
                            vm.AddMessage($"Failed to find root folder for store {store.DisplayName}");
                        }
                        else
                        {
                            var updated = await CheckAttachmentsUploaded(rootFolder, attachmentAssociations, allAssociations, api,
                                vm, folderResults);
                            
                            // The count is taken from the collection returned by
                            // CheckAttachmentsUploaded.
                            vm.AddMessage($"{updated.Count} emails fixed");
                        }

                        // Drops the local references before the next store. The folder results
                        // list stays alive through vm.StoreResults.
                        allAttachments = null;
                        allAssociations = null;
                        attachmentAssociations = null;
                    }
                    else
                    {
                        vm.AddMessage($"No uploaded emails with attachments received between {attachmentCheckBoundary.ToShortDateString()} and {attachmentCheckCutOff.ToShortDateString()} were found.");
                    }

                    emails = null;
                    folderResults = null;
                }
            }
            catch (Exception ex)
            {
                var msg = $"Error running attachment check: {ex.Message}";
                ErrorHelper.LogException(ex, msg);
                vm.AddError(msg);
                success = false;
            }
            
            // Runs after the outer catch as well, so a cancelled run always returns false and ends
            // with the cancel message.
            if (vm.Cancelled)
            {
                success = false;
                vm.AddMessage("User cancelled");
            }

            return success;
        }    
    }
}
