using System.Collections.Generic;
using System.Diagnostics;
using Outlook = Microsoft.Office.Interop.Outlook;
using Fenvirex.Api;
using Fenvirex.Api.Models;
using Fenvirex.Api.Messages;

namespace Fenvirex.Office.Outlook2013.UI.Action.Document
{
    /**
     * ViewModel for the upload document pane.
     */
    public class UploadDocumentViewModel : ViewModelBase
    {
        // For getting the folders.
        private FenvirexApiClient api;
        /// <summary>
        /// Stored here but not read by any member of this class.
        /// </summary>
        private Configuration config;

        private bool enabled;

        public bool Enabled {
            get { return enabled; }
            set {
                if (value != enabled) {
                    enabled = value;
                    OnPropertyChanged("Enabled");
                }
            }
        }

        private string actionAlias;

        public string ActionAlias {
            get { return actionAlias; }
            set {
                if (value != actionAlias) {
                    actionAlias = value;
                    OnPropertyChanged("ActionAlias");
                }
            }
        }

        private bool emailUploaded;

        public bool EmailUploaded {
            get { return emailUploaded; }
            set {
                if (value != emailUploaded) {
                    emailUploaded = value;
                    OnPropertyChanged("EmailUploaded");
                }
            }
        }

        private bool loadingFolders;

        public bool LoadingFolders {
            get { return loadingFolders; }
            set {
                if (value != loadingFolders) {
                    loadingFolders = value;
                    OnPropertyChanged("LoadingFolders");
                }
            }
        }

        /// <summary>
        /// Setters raise PropertyChanged only when the reference changes, so changing a list in
        /// place does not refresh the bound view.
        /// </summary>
        private List<AttachmentViewModel> attachments;

        public List<AttachmentViewModel> Attachments {
            get { return attachments; }
            set {
                if (value != attachments) {
                    attachments = value;
                    OnPropertyChanged("Attachments");
                }
            }
        }

        private List<DocumentFolder> folders;

        public List<DocumentFolder> Folders {
            get { return folders; }
            set {
                if (value != folders) {
                    folders = value;
                    OnPropertyChanged("Folders");
                }
            }
        }

        private bool uploading;

        public bool Uploading {
            get { return uploading; }
            set {
                if (value != uploading) {
                    uploading = value;
                    OnPropertyChanged("Uploading");
                }
            }
        }

        /**
         * Default constructor.
         * 
         * @param api The API.
         * @param config The configuration service.
         */
        public UploadDocumentViewModel(FenvirexApiClient api, Configuration config)
        {
            this.api = api;
            this.config = config;
        }

        /// <summary>
        /// The email last passed to SetDetails; uploads and the upload check read their properties
        /// from it.
        /// </summary>
        Outlook.MailItem mail;

        /**
         * Called when the currently viewed email changes and the UI needs to
         * update.
         * 
         * @param mail The mail being viewed.
         */
        public async void SetDetails(Outlook.MailItem mail)
        {            
            // Store the mail first, because IsEmailUploaded below reads from this field.
            this.mail = mail;

            List<AttachmentViewModel> attachmentViewModels = new List<AttachmentViewModel>();

            Outlook.Attachments attachments = mail.Attachments;
            // One view model per attachment, in the order the mail reports them.
            foreach (Outlook.Attachment attachment in attachments) {
                AttachmentViewModel viewModel = new AttachmentViewModel(attachment, mail);
                attachmentViewModels.Add(viewModel);
            }

            // Computed before the new attachments are published, so the view reads the current
            // upload state along with them.
            EmailUploaded = IsEmailUploaded();
            Attachments = attachmentViewModels;

            // Kick off an async job to get the list of document folders.
            LoadingFolders = true;
            // The folder list depends on the ActionId stored on the mail; LoadingFolders stays
            // true until the call returns. A failed call leaves no folders.
            string actionId = MailHelper.GetMailProperty("ActionId", mail);
            List<DocumentFolder> actionFolders = null;
            try {
                actionFolders = await api.GetActionFoldersAsync(actionId);
            }
            catch (System.Exception ex) {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            // A reply for a mail that is no longer shown is dropped; the request for the current
            // mail sets the folders and clears LoadingFolders.
            if (mail != this.mail) return;
            Folders = actionFolders;
            LoadingFolders = false;
        }

        /**
         * Handle attachment uploded to doc folder.
         * 
         * @param attachments The attachments.
         * @param folder The folder.
         */
        public async void UploadedAttachmentToDocumentFolder(List<AttachmentViewModel> attachments, DocumentFolder folder)
        {
            Debug.WriteLine("Uploading attachment to folder: " + folder.name);

            // Uploading stays true until every selected attachment has been tried in turn.
            Uploading = true;

            // Attachments are copied by email id, so nothing is sent unless the email itself has
            // already been uploaded.
            EmailUploaded = IsEmailUploaded();
            if (EmailUploaded) {
                Outlook.MailItem mail = this.mail;
                
                // Update the attachments.
                foreach (AttachmentViewModel attachment in attachments) {
                    // Names the attachment by position, e.g. Index 2 gives "AttachmentIndex2"; the
                    // same key prefixes the stored log id.
                    string index = "AttachmentIndex" + attachment.Index;

                    try {
                        CopyAttachmentToFolderResponse response = await api
                            .UploadAttachmentsToDocumentFolderAsync(
                                MailHelper.GetMailProperty("ActionId", mail),
                                index,
                                MailHelper.GetMailProperty("FenviRexEmailId", mail),
                                folder.folder_id);

                        // Only a success marks the attachment and records its log id on the mail; any
                        // other status leaves it unmarked and the loop carries on.
                        if (response.status == "Success") {
                            MailHelper.SetMailProperty(index + "LogId", response.results.log_id, mail);
                            attachment.Uploaded = true;
                        }
                    }
                    catch (System.Exception ex) {
                        // A failed request leaves this attachment unmarked, like a failed status.
                        Trace.WriteLine(ex.Message);
                        Trace.WriteLine(ex.StackTrace);
                    }
                }
            }

            Uploading = false;
        }

        /**
         * Check that email has been uploaded.
         * 
         * @return true if the email has been uploaded.
         */
        private bool IsEmailUploaded()
        {
            // The email counts as uploaded only when FenviRexEmailId parses as an integer; a missing
            // or non-numeric value means false.
            int emailId;
            return int.TryParse(MailHelper.GetMailProperty("FenviRexEmailId", mail), out emailId);
        }

        /**
         * Check that email has been uploaded.
         */
        public void CheckEmailUploaded()
        {
            EmailUploaded = IsEmailUploaded();
        }
    }
}
