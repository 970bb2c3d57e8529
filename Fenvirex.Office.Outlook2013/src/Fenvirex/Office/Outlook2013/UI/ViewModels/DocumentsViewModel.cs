/*
 * Holds the attachment list shown for one email under an action and runs the two document-explorer
 * dialogs. SetDetails must be called first: the email id decides whether LoadAttachmentsAsync
 * sends a request at all, and both dialogs receive the action id. LoadAttachments fetches once
 * until Reset, while RefreshAttachments always fetches again. Both go through
 * LoadAttachmentsAsync, which sets Loading around the request and replaces Attachments on success.
 * AttachDocumentToEmail listens for a document picked in the explorer, downloads it and raises
 * AddAttachment with the local path for the host to attach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.UI.ViewModels;
using Fenvirex.Office.Common.UI.Views;

namespace Fenvirex.Office.Outlook2013.UI.ViewModels 
{
    public class DocumentsViewModel : ViewModelBase
    {
        private bool loading;
        private bool composing;
        private List<AttachmentViewModel> attachments;
        private readonly FenvirexApi api;
        private string actionId;
        /// <summary>
        /// Set when a load starts; only Reset clears it so that the next LoadAttachments fetches
        /// again.
        /// </summary>
        private bool initialLoad;
        private string emailId;

        public bool Loading
        {
            get
            {
                return loading;
            }
            set
            {
                if (value != loading)
                {
                    loading = value;
                    OnPropertyChanged("Loading");
                }
            }
        }

        public bool Composing
        {
            get
            {
                return composing;
            }
            set
            {
                if (value != composing)
                {
                    composing = value;
                    OnPropertyChanged("Composing");
                }
            }
        }

        public delegate void AddAttachmentEventHandler(string filePath, string fileName);
        /// <summary>
        /// Raised with the downloaded file's local path and its name after a document is picked in
        /// the explorer; with no subscriber nothing happens.
        /// </summary>
        public event AddAttachmentEventHandler AddAttachment;

        public List<AttachmentViewModel> Attachments
        {
            get
            {
                return attachments;
            }
            set
            {
                if (value != attachments)
                {
                    attachments = value;
                    OnPropertyChanged("Attachments");
                }
            }
        }


        public DocumentsViewModel(FenvirexApi api)
        {
            this.api = api;
        }

        /// <summary>
        /// Only stores what later loads and dialogs use; it does not load anything or clear the
        /// current Attachments.
        /// </summary>
        public void SetDetails(string actionId, string emailId, bool composing)
        {
            this.actionId = actionId;
            this.emailId = emailId;
            this.Composing = composing;
        }

        public async Task<bool> LoadAttachments()
        {
            // Fetches only once until Reset; a load that failed is tried again on the next call.
            if (initialLoad == false)
            {
                // The flag is set before awaiting, so a second call made while the first fetch is
                // still running returns true at once without waiting for it.
                initialLoad = true;
               return initialLoad = await LoadAttachmentsAsync();
            }
            return true;
        }

        public void Reset()
        {
            initialLoad = false;
        }

        /// <summary>
        /// Leaves the initialLoad flag alone and discards the result, so a failed refresh does not
        /// make the next LoadAttachments fetch again.
        /// </summary>
        public async Task RefreshAttachments()
        {
            await LoadAttachmentsAsync();
        }

        private async Task<bool> LoadAttachmentsAsync()
        {
            Loading = true;
            bool success = false;
            
            // With a null or empty email id no request is made and the method returns false,
            // though Loading still goes true and then false.
            if (String.IsNullOrEmpty(emailId) == false)
            {
                try
                {
                    // One request filtered by the email id with a page size of 50; only this one
                    // page is requested.
                    var att = await api.Resources.Attachments.GetAll(new Dictionary<string, string>()
                                                             {
                                                                 {"email", emailId},
                                                                 {"pageSize", "50"}
                                                             });

                    // A null result leaves the previous Attachments in place and the method
                    // returns false.
                    if (att != null)
                    {
                        // A new list is assigned each time, so the setter's reference check passes
                        // and the change is raised even when the contents are the same.
                        Attachments = att.Select(a => new AttachmentViewModel(a)).ToList();
                        success = true;
                    }
                }
                catch (Exception e)
                {
                    // A failed request is logged and returns false like a null result, so Loading
                    // is still cleared below.
                    ErrorHelper.LogException(e, "Error loading attachments");
                }
            }

            Loading = false;
            return success;
        }

        public void CopyAttachmentToDocumentFolder(List<AttachmentViewModel> selectedAttachments)
        {
            ErrorHelper.LogMessage("DocumentsViewModel.CopyAttachmentToDocumentFolder");
            try
            {
                // The selected view models are unwrapped to their Attachment objects, and
                // ShowDialog blocks until the explorer closes. A null list throws inside Select
                // and is logged like any other failure.
                var window = new DocumentExplorerView(new DocumentExplorerViewModel(api, selectedAttachments.Select(avm => avm.Attachment).ToList(), actionId));
                window.ShowDialog();
            }
            catch(Exception e)
            {
                ErrorHelper.LogException(e, "Error showing save window");
            }
        }

        public void AttachDocumentToEmail()
        {
            ErrorHelper.LogMessage("DocumentsViewModel.AttachDocumentToEmail");
            try
            {
                // This explorer view model gets false as its second argument, where the save
                // dialog above receives the attachments instead.
                var vm = new DocumentExplorerViewModel(api, false, actionId);
                // The handler is attached only while the modal dialog is open and is removed when
                // ShowDialog returns, so this view model stops receiving the explorer view model's
                // events afterwards.
                vm.OpenFromFenvirex += new DocumentExplorerViewModel.OpenFromFenvirexEventHandler(OpenFromFenvirex);
                var window = new DocumentExplorerView(vm);
                window.ShowDialog();
                vm.OpenFromFenvirex -= OpenFromFenvirex; 
            }
            catch (Exception e)
            {
                ErrorHelper.LogException(e, "Error showing open window");
            }
        }

        /// <summary>
        /// async void because it is an event handler; a failed download is logged here, as the
        /// window handlers above do, instead of leaving the method.
        /// </summary>
        private async void OpenFromFenvirex(string documentid, string url, string file, string fileName)
        {
            try
            {
                // The picked file is downloaded first, and only then are the returned local path
                // and the original name passed on to AddAttachment subscribers.
                string filepath = await api.Resources.Files.DownloadFileAsync(file, fileName);
                OnAddAttachment(filepath, fileName);
            }
            catch (Exception e)
            {
                ErrorHelper.LogException(e, "Error downloading document");
            }
        }


        private void OnAddAttachment(string filePath, string fileName)
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot leave a null to invoke.
            AddAttachmentEventHandler handler = AddAttachment;
            if (handler != null)
            {
                handler(filePath, fileName);
            }
        }


    }
}
