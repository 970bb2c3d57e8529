/*
 * Saves each attachment of an Outlook mail item to a temporary file, reads it back into memory,
 * and uploads the ones not already recorded on the filed email. The first pass saves every
 * attachment in the collection's 1-based order and stores its bytes under keys "file1", "file2"
 * and so on. The second pass walks the same indexes again and pairs attachment j with the stored
 * entry at position j - 1. Each upload creates a file resource first and then an attachment record
 * that links that file to the email. Progress is reported through the view model, and every
 * failure is logged and folded into one boolean result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fenvirex.Api.Rest.Core.Messages.Responses;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Outlook2013.UI.ViewModels;
using Microsoft.Office.Interop.Outlook;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Api.Resources;

namespace Fenvirex.Office.Outlook2013.Helpers
{
    public static partial class MailHelper
    {
        /// <summary>
        /// Returns true only when every upload it attempted succeeded. Attachments that are skipped
        /// as already present do not affect the result. Items in existingAttachments are read
        /// dynamically through their displayName and oldNfsPath members.
        /// </summary>
        public static async Task<bool> UploadAttachments(MailItem mail, FenvirexApi api, string emailId, List<dynamic>existingAttachments, AttachmentIntegrityCheckViewModel vm)
        {
            ErrorHelper.LogMessage("Upload Attachments");
            // Starts as true and is only ever set to false, so a single failure makes the whole
            // call return false.
            var success = true;

            var attachments = mail.Attachments;
            try
            {
                var attachmentCount = attachments.Count;
                var files = new Dictionary<string, byte[]>();
                var bodyFormat = mail.BodyFormat;

                // Outlook collections are 1-based, so the loop runs from 1 to Count inclusive.
                for (var i = 1; i <= attachmentCount; i++)
                {
                    await vm.UpdateState("Checking email attachments", "Email " + emailId + " Preparing attachment " + i + " / " + attachmentCount);

                    Attachment attachment = attachments[i];
                    // Builds the dictionary key for this attachment, so the third attachment is
                    // stored under "file3".
                    var fileResource = "file" + i;
                    // The path is joined by plain string concatenation rather than Path.Combine,
                    // so the separators in the constant decide the final path.
                    var tempPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Fenvirex.Office.Common.Constants.TempFolderPath;
                    if (!Directory.Exists(tempPath))
                    {
                        Directory.CreateDirectory(tempPath);
                    }
                    var fileName = attachment.FileName;
                    // Path.GetFileName strips any directory part from the attachment name, so
                    // "a\\b.txt" becomes "b.txt".
                    var path = Path.Combine(tempPath, Path.GetFileName(fileName));
                    var fullTempPath = Path.GetFullPath(tempPath);
                    // The resolved path must lie under the temp folder and must not be the folder
                    // itself, which happens when the name reduces to nothing. Throwing here lands
                    // in the outer catch, so processing stops and the method returns false.
                    if (!Path.GetFullPath(path).StartsWith(fullTempPath, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(Path.GetFullPath(path).TrimEnd('\\'), fullTempPath.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
                    {
                        throw new System.InvalidOperationException("Attachment file name is not valid: " + fileName);
                    }

                    // Newer outlooks set a temp folder that deletes the temp file as soon as it is accessed
                    // This causes a failure on save as file as the file cannot be found.
                    var tempFolder = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\15.0\Outlook\Security", "OutlookSecureTempFolder", null) as string;
                    // Clears files whose names contain the attachment's base name from Outlook's
                    // secure temp folder before saving. For "report.v2.pdf" the base is
                    // "report.v2"; a name with no dot, or only a leading one, is used whole.
                    if (tempFolder != null && Directory.Exists(tempFolder))
                    {
                        var outlookTempFolder = new DirectoryInfo(tempFolder);

                        var lastIndexOfDot = fileName.LastIndexOf(".");
                        var partialName = lastIndexOfDot > 0 ? fileName.Substring(0, lastIndexOfDot): fileName;

                        // String.Contains is an ordinal, case-sensitive match. A base name of
                        // "report" therefore also deletes "report_final.docx".
                        foreach (var file in outlookTempFolder.GetFiles().Where(f => f.Name.Contains(partialName)))
                        {
                            try
                            {
                                file.Delete();
                            }
                            catch (System.Exception)
                            {
                                ErrorHelper.LogMessage("Failed to delete file from outlook secure tempfolder");
                            }
                        }
                    }

                    attachment.SaveAsFile(path);
                    byte[] fileBytes;
                    using (var stream = new FileStream(path, FileMode.Open))
                    {
                        fileBytes = new byte[stream.Length];

                        stream.Read(fileBytes, 0, (int)stream.Length);
                        stream.Close();
                    }
                    // The temporary copy is removed as soon as it has been read. From then on the
                    // bytes live only in the dictionary.
                    File.Delete(path);
                    files.Add(fileResource, fileBytes);
                    attachment = null;
                }

                // Reads the attachments again by index. Entry j - 1 in the dictionary holds the
                // bytes saved for attachment j in the first pass.
                for (var j = 1; j <= attachmentCount; j ++)
                {
                    var attachment = attachments[j];
                    var file = files.ElementAt(j - 1);
                    var fileName = attachment.FileName;
                    var index = attachment.Index;
                    // The content ID, attach method and attach flags are read from MAPI properties
                    // and passed unchanged to BuildAttachment. The "as string" cast gives null
                    // when the content ID is not a string.
                    var cid = attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001F") as string; //PR_ATTACHMENT_CONTENT_ID
                    var prAttachMethod = (long)attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x37050003"); // PR_ATTACH_METHOD
                    var prAttachFlags = (long)attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x37140003");
                    
                    // Skips an attachment already on the filed email: one with the same display
                    // name and "AttachmentIndex" tag, as MailWrapper's upload records them.
                    if (!existingAttachments.Any(att => att.displayName == fileName && att.oldNfsPath == "AttachmentIndex" + index))
                    {
                        await vm.UpdateState("Checking attachments", "Email " + emailId + " Uploading attachment " + j + " / " + attachmentCount);
                        //create the file
                        var createFileResponse = await api.Resources.Files
                            .CreateFileAsync(file.Value, fileName);
                        if (createFileResponse.Success)
                        {
                            // The ID of the first returned resource identifies the new file in the
                            // attachment record.
                            var fileId = createFileResponse.Resources.First().id;

                            //add email attachment
                            dynamic result = await api.Resources.Attachments.CreateAttachmentAsync(
                                BuildAttachment(fileId, emailId, bodyFormat, cid, prAttachMethod, prAttachFlags, index.ToString(), fileName));
                            // Attachment creation counts as failed unless the response reports
                            // success and returns at least one resource.
                            if (!(result.Success && result.Resources.Count > 0))
                            {
                                ErrorHelper.LogMessage("Create attachment failed");
                                ErrorHelper.LogMessage("fileId: " + fileId);
                                success = false;
                            }
                            fileId = null;
                        }
                        else
                        {
                            ErrorHelper.LogMessage("Create file failed");
                            success = false;
                        }
                        
                        if (!success)
                        {
                            ErrorHelper.LogMessage("Failed to upload attachment:");
                            ErrorHelper.LogMessage("emailId: " + emailId);
                            ErrorHelper.LogMessage("index: " + index);
                            ErrorHelper.LogMessage("fileName: " + fileName);
                        }
                    }
                    attachment = null;
                    file = new KeyValuePair<string, byte[]>();
                    cid = null;
                }
                files = null;
            } 
            catch (System.Exception ex)
            {
                // Any exception, including the invalid-name check above, ends processing.
                // Attachments not yet handled are neither saved nor uploaded.
                ErrorHelper.LogException(ex, "Error uploading attachments");
                success = false;
            }
            mail = null;
            return success;
        }
    }
}
