/*
 * Saves mail attachments to temporary files, uploads them through the API and links each uploaded
 * file to an email record, writing the uploaded file and the link outcome back onto the matching
 * attachment view model. The attachment comes from the mail item's own 1-based Attachments
 * collection when no existing list is given, or from that 0-based list otherwise, using the view
 * model's Index in both cases. The same save, upload, link and delete sequence runs in two places:
 * once when no view model carries an error, and once, for every view model, when some error has
 * ErrorType 1. A failure for one attachment is logged and the loop moves on to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Request;
using Fenvirex.Office.Common;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Api.SubSystems;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.Options;
using Fenvirex.Office.Common.Services;
using Fenvirex.Office.Outlook2013;
using Fenvirex.Office.Outlook2013.UI.Dock;
using Fenvirex.Office.Outlook2013.UI.ViewModels;
using Microsoft.Office.Interop.Outlook;

namespace Fenvirex.Office.Outlook2013.Helpers
{
    public static partial class MailHelper
    {
        /// <summary>
        /// Returns true only when the ErrorType 1 pass ran without an exception reaching the outer
        /// catch; the error-free pass, a confirmed cancel and any outer failure all return false.
        /// Uploads done before a cancel or failure are not undone, and per-attachment results are
        /// left on the view models' File and Confirmed, not in the return value.
        /// </summary>
        private static async Task<bool> UploadAttachments(MailItem mail,
            List<object> existingAttachments, string emailId, FenvirexApi api,
            AttachmentIntegrityCheckViewModel vm)
        {
            // Set to true only in the ErrorType 1 branch; this is the value returned when the
            // method finishes normally.
            bool backup = false;

            try
            {
                // The first pass runs only if every view model has a null, empty or whitespace
                // Error; an empty Attachments list also satisfies All, so nothing is uploaded and
                // false is returned.
                if (vm.Attachments.All(f => string.IsNullOrWhiteSpace(f.Error)))
                {
                    // Save as an attachment
                    foreach (var attachmentViewModel in vm.Attachments)
                    {
                        // Cancellation is checked once per attachment, before its upload starts,
                        // so an upload already in progress runs to completion; with no progress
                        // dialog there is no check at all.
                        if (ProgressService.Current.ProgressDialog !=
                            null)
                            if (
                                ProgressService.Current.ProgressDialog
                                    .CancellationPending)
                            {
                                // The question text is filled with the product name and the
                                // installation name.
                                var result = MessageBoxService.ShowYesNo(string.Format(Resources.UserCanceledQuestion,
                                    ApplicationOptions.Current.ProductName, FenvirexConnect.Current.InstallationName));
                                
                                // Answering Yes stops at once with false, leaving attachments
                                // processed earlier uploaded and linked; any other answer carries
                                // on with this attachment.
                                if (result == MessageBoxService.Result.Yes)
                                {
                                    return false;
                                }
                            }
                        
                        // Entries with a non-blank Error are skipped and keep their previous File
                        // and Confirmed values.
                        if (!string.IsNullOrWhiteSpace(attachmentViewModel
                            .Error))
                            continue;
                        // Logged before the branch, so the trace shows the file id even when the
                        // name check below skips the attachment.
                        Constants.LogTrace(typeof (MailHelper),
                            "Uploading Attachment with file Id '{0}'",
                            attachmentViewModel.FileId);
                        // Any exception from saving, uploading or linking is caught per
                        // attachment, so one bad attachment does not stop the rest.
                        try
                        {
                            // means we're in the ica
                            if (existingAttachments == null)
                            {
                                // Outlook's Attachments collection is 1-based while Index is
                                // 0-based, so Index 0 reads Attachments[1].
                                var item = mail.Attachments[
                                    attachmentViewModel.Index + 1];
                                // string.Equals here is an ordinal, case-sensitive comparison; if
                                // the name at that position differs, the attachment is neither
                                // uploaded nor marked, and no status is shown for it.
                                if (
                                    item.FileName.Equals(
                                        attachmentViewModel.Name))
                                {
                                    // Progress shows a 1-based position against the total count;
                                    // for example Index 2 of four view models shows 3 and 4 with
                                    // the file name.
                                    ProgressService.Current
                                        .StatusContent = string.Format(
                                        Resources.UploadAttachmentToAsObjectFormat,
                                        attachmentViewModel.Index + 1,
                                        vm.Attachments.Count,
                                        item.FileName);

                                    // Only the final name segment is kept and appended directly to
                                    // the temp path, so two attachments with the same name reuse
                                    // one temp file in turn.
                                    var fileName =
                                        FenvirexFile.GetTempPath() +
                                        Path.GetFileName(item.FileName);

                                    // Clears a leftover file of the same name so that the upload
                                    // reads the copy saved just below.
                                    if (File.Exists(fileName))
                                        File.Delete(fileName);

                                    item.SaveAsFile(fileName);

                                    var file = FenvirexFile.FromPath(fileName);

                                    // UploadFile receives the view model's FileId as well as the
                                    // API; its result becomes the File stored on the view model
                                    // and the object that is linked below.
                                    var uploadedFile = await
                                        file.UploadFile(api,
                                            attachmentViewModel.FileId);

                                    attachmentViewModel.File = uploadedFile;

                                    // CreateAsObjectToEmail reports back through callbacks, and
                                    // this TaskCompletionSource turns them into something that can
                                    // be awaited. Both success and failure complete it, so the
                                    // await returns either way. Confirmed takes its result, so a
                                    // failed link leaves the attachment unconfirmed.
                                    var task =
                                        new TaskCompletionSource<bool>();

                                    _ =
                                        api.CreateAsObjectToEmail(emailId, uploadedFile,
                                            _ =>
                                            {
                                                task.SetResult(true);
                                            }, _ => task.SetResult(false));
                                    // True when the success callback ran, false when the failure
                                    // callback ran.
                                    var linked = await task.Task;

                                    // Reached only after both upload and link have completed; if
                                    // either throws, control goes to the catch below before this
                                    // delete.
                                    File.Delete(fileName);

                                    // File was set before linking, so after a failed link File
                                    // holds the upload while Confirmed is false.
                                    attachmentViewModel.Confirmed = linked;
                                }
                            }
                            else
                            {
                                // The existing list is indexed 0-based directly, unlike the mail
                                // item's collection above, and this path has no name check.
                                var item =
                                    existingAttachments[attachmentViewModel.Index];

                                // The list holds plain objects; an entry that is not an Attachment
                                // throws InvalidCastException here, which the per-attachment catch
                                // logs.
                                var attachment = (Attachment) item;

                                // Same 1-based progress numbering as the other path.
                                ProgressService.Current
                                    .StatusContent = string.Format(
                                    Resources.UploadAttachmentToAsObjectFormat,
                                    attachmentViewModel.Index + 1,
                                    vm.Attachments.Count,
                                    attachment.FileName);

                                // A blank FileId selects this branch; the non-blank branch below
                                // runs the same steps and differs only in the FileId handed to
                                // UploadFile.
                                if (string.IsNullOrWhiteSpace(
                                    attachmentViewModel.FileId))
                                {
                                    string fileName = attachment.FileName;

                                    // The name is first passed through RemoveAttachmentIdTag with
                                    // the attachment and email id, then Path.GetFileName drops any
                                    // directory part so the temp path stays a single name under
                                    // the temp folder.
                                    fileName = Path.GetFileName(RemoveAttachmentIdTag(
                                        attachment, fileName, emailId));

                                    // Unlike the other path, no leftover file is deleted first;
                                    // the save writes to the same concatenated path used for
                                    // reading and deleting below.
                                    attachment.SaveAsFile(
                                        FenvirexFile.GetTempPath() +
                                        fileName);

                                    var file = FenvirexFile.FromPath(
                                        FenvirexFile.GetTempPath() +
                                        fileName);

                                    // FileId is blank here, and that blank value is what
                                    // UploadFile receives.
                                    var uploadedFile = await
                                        file.UploadFile(api,
                                            attachmentViewModel.FileId);

                                    attachmentViewModel.File = uploadedFile;

                                    var task =
                                        new TaskCompletionSource<bool>();

                                    _ =
                                        api.CreateAsObjectToEmail(emailId, uploadedFile,
                                            _ =>
                                            {
                                                task.SetResult(true);
                                            }, _ => task.SetResult(false));
                                    var linked = await task.Task;

                                    // Deletes by rebuilding the same path, so it must match the
                                    // string used for SaveAsFile.
                                    File.Delete(FenvirexFile.GetTempPath() +
                                                fileName);

                                    attachmentViewModel.Confirmed = linked;
                                }
                                else
                                {
                                    // Same sequence as the blank FileId branch; the existing
                                    // FileId is passed on to UploadFile.
                                    string fileName = attachment.FileName;

                                    fileName = Path.GetFileName(RemoveAttachmentIdTag(
                                        attachment, fileName, emailId));

                                    attachment.SaveAsFile(
                                        FenvirexFile.GetTempPath() +
                                        fileName);

                                    var file = FenvirexFile.FromPath(
                                        FenvirexFile.GetTempPath() +
                                        fileName);

                                    // Here UploadFile gets the non-blank FileId already recorded
                                    // on the view model.
                                    var uploadedFile = await
                                        file.UploadFile(api,
                                            attachmentViewModel
                                                .FileId);

                                    attachmentViewModel.File = uploadedFile;

                                    var task =
                                        new TaskCompletionSource<bool>();

                                    // even though this is an existing attachment, the
                                    //  as-object relationship may be removed. recreate it. 

                                    _ =
                                        api.CreateAsObjectToEmail(emailId, uploadedFile,
                                            _ =>
                                            {
                                                task.SetResult(true);
                                            }, _ => task.SetResult(false));
                                    // Linking is awaited as in the other branches, and its outcome
                                    // sets Confirmed below.
                                    var linked = await task.Task;

                                    // Removes the temp copy once the link outcome is known.
                                    File.Delete(FenvirexFile.GetTempPath() +
                                                fileName);
                                    attachmentViewModel.Confirmed = linked;
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // The file id and message are logged with the exception; File and
                            // Confirmed keep whatever values were set before the failure, so File
                            // may hold an upload whose link never completed.
                            Constants.LogError(typeof (MailHelper),
                                "Error uploading email attachment with file Id '{0}'. Message: {1}",
                                ex, attachmentViewModel.FileId, ex.Message);
                        }
                    }
                }
                else
                {
                    // no file id, but named
                    bool hasNamedErrors = vm.Attachments.Any(f =>
                        (!string.IsNullOrWhiteSpace(f.Error))
                        && (f.ErrorType == 1));
                    // With some errors present, the second pass runs only if at least one errored
                    // entry has ErrorType 1. Example: two view models, one with an Error and
                    // ErrorType 2, uploads nothing and returns false; change that ErrorType to 1
                    // and both view models are processed, including the errored one.
                    if (hasNamedErrors)
                    {
                        // Set before the loop, so it stays true even if every upload in this pass
                        // fails, since those failures are caught per attachment.
                        backup = true;

                        // Save as an attachment
                        foreach (var attachmentViewModel in vm.Attachments)
                        {
                            // This pass has no cancellation prompt and no skip for view models
                            // with an Error, so every entry, errored or not, goes through the
                            // upload steps.
                            Constants.LogTrace(typeof (MailHelper),
                                "Uploading Attachment with file Id '{0}'",
                                attachmentViewModel.FileId);
                            try
                            {
                                // means we're in the ica
                                if (existingAttachments == null)
                                {
                                    // Same 1-based mapping as the first pass: Index 0 reads
                                    // Attachments[1].
                                    var item = mail.Attachments[
                                        attachmentViewModel.Index + 1];
                                    if (
                                        item.FileName.Equals(
                                            attachmentViewModel.Name))
                                    {
                                        ProgressService.Current
                                            .StatusContent = string.Format(
                                            Resources
                                                .UploadAttachmentToAsObjectFormat,
                                            attachmentViewModel.Index + 1,
                                            vm.Attachments.Count,
                                            item.FileName);

                                        // Same temp naming as the first pass, with any leftover
                                        // copy deleted before saving.
                                        var fileName =
                                            FenvirexFile.GetTempPath() +
                                            Path.GetFileName(item.FileName);

                                        if (File.Exists(fileName))
                                            File.Delete(fileName);

                                        item.SaveAsFile(fileName);

                                        var file =
                                            FenvirexFile.FromPath(fileName);

                                        var uploadedFile = await
                                            file.UploadFile(api,
                                                attachmentViewModel.FileId);

                                        attachmentViewModel.File = uploadedFile;

                                        var task =
                                            new TaskCompletionSource<bool>();

                                        // Linked and awaited the same way as in the first pass.
                                        _ =
                                            api.CreateAsObjectToEmail(emailId,
                                                uploadedFile,
                                                _ =>
                                                {
                                                    task.SetResult(true);
                                                }, _ => task.SetResult(false));
                                        var linked = await task.Task;

                                        File.Delete(fileName);

                                        attachmentViewModel.Confirmed = linked;
                                    }
                                }
                                else
                                {
                                    // 0-based lookup into the supplied list; a non-Attachment
                                    // entry throws at the cast and is logged by the catch below.
                                    var item =
                                        existingAttachments[
                                            attachmentViewModel.Index];

                                    var attachment = (Attachment) item;

                                    ProgressService.Current
                                        .StatusContent = string.Format(
                                        Resources
                                            .UploadAttachmentToAsObjectFormat,
                                        attachmentViewModel.Index + 1,
                                        vm.Attachments.Count,
                                        attachment.FileName);

                                    // A blank FileId is passed to UploadFile as it is; the else
                                    // branch passes the existing one.
                                    if (string.IsNullOrWhiteSpace(
                                        attachmentViewModel.FileId))
                                    {
                                        string fileName = attachment.FileName;

                                        fileName = Path.GetFileName(RemoveAttachmentIdTag(
                                            attachment, fileName, emailId));

                                        attachment.SaveAsFile(
                                            FenvirexFile.GetTempPath() +
                                            fileName);

                                        var file = FenvirexFile.FromPath(
                                            FenvirexFile.GetTempPath() +
                                            fileName);

                                        var uploadedFile = await
                                            file.UploadFile(api,
                                                attachmentViewModel.FileId);

                                        attachmentViewModel.File = uploadedFile;

                                        var task =
                                            new TaskCompletionSource<bool>();

                                        // The link is created here too, whatever the ErrorType of
                                        // this entry.
                                        _ =
                                            api.CreateAsObjectToEmail(emailId,
                                                uploadedFile,
                                                _ =>
                                                {
                                                    task.SetResult(true);
                                                }, _ => task.SetResult(false));
                                        var linked = await task.Task;

                                        File.Delete(
                                            FenvirexFile.GetTempPath() +
                                            fileName);

                                        attachmentViewModel.Confirmed = linked;
                                    }
                                    else
                                    {
                                        // Same steps as the blank FileId branch above.
                                        string fileName = attachment.FileName;

                                        fileName = Path.GetFileName(RemoveAttachmentIdTag(
                                            attachment, fileName, emailId));

                                        attachment.SaveAsFile(
                                            FenvirexFile.GetTempPath() +
                                            fileName);

                                        var file = FenvirexFile.FromPath(
                                            FenvirexFile.GetTempPath() +
                                            fileName);

                                        var uploadedFile = await
                                            file.UploadFile(api,
                                                attachmentViewModel
                                                    .FileId);

                                        attachmentViewModel.File = uploadedFile;

                                        var task =
                                            new TaskCompletionSource<bool>();

                                        _ =
                                            api.CreateAsObjectToEmail(emailId,
                                                uploadedFile,
                                                _ =>
                                                {
                                                    task.SetResult(true);
                                                }, _ => task.SetResult(false));
                                        // The link outcome decides Confirmed for this entry.
                                        var linked = await task.Task;

                                        File.Delete(
                                            FenvirexFile.GetTempPath() +
                                            fileName);
                                        attachmentViewModel.Confirmed = linked;
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                // Logged and skipped as in the first pass; the loop continues and
                                // backup stays true.
                                Constants.LogError(typeof (MailHelper),
                                    "Error uploading email attachment with file Id '{0}'. Message: {1}",
                                    ex, attachmentViewModel.FileId, ex.Message);
                            }
                        }
                    }
                }

                // True only when the ErrorType 1 pass ran; the error-free pass and the case with
                // errors but none of ErrorType 1 both return false.
                return backup;
            }
            catch (System.Exception exception)
            {
                // Reached for failures outside the per-attachment try blocks, such as reading
                // vm.Attachments or the progress and message box calls in the cancel check.
                Constants.LogError(typeof (MailHelper),
                    "Error uploading email attachment. Message: {0}",
                    exception, exception.Message);
                // Returns false even if the ErrorType 1 branch had already set backup.
                return false;
            }
        }
    }
}
