/*
 * Uploads the Outlook emails selected in the active explorer against the action chosen in an
 * action explorer, and exposes the progress through bindable properties. AssignEmails collects the
 * mail items and the chosen action, builds one UploadEmailViewModel per mail, then awaits
 * UploadEmails, which uploads them one after another. CancelUpload only raises the Cancelling
 * flag, which the upload loop checks before each item. Items that fail or are cancelled go into
 * FailedUploads, and the view model listens to each of them so that Success can become true again
 * once all of them report success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.UI.ViewModels;
using Fenvirex.Office.Common.UI;
using Fenvirex.Office.Common.UI.ViewModels.ActionExplorer;
using Fenvirex.Office.Outlook2013.Helpers;

namespace Fenvirex.Office.Outlook2013.UI.ViewModels
{
    public class MultiAssociateActionViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by CancelUpload and read by UploadEmails before each item; UploadEmails clears it
        /// after a cancelled run, so the next run starts uncancelled.
        /// </summary>
        private bool cancelling;
        public bool Cancelling
        {
            get { return cancelling; }
            set
            {
                if (value != cancelling)
                {
                    cancelling = value;
                    OnPropertyChanged("Cancelling");
                }
            }
        }

        /// <summary>
        /// Set true at the start of each run and false on the first failure or cancellation;
        /// Uvm_PropertyChanged can set it back to true afterwards.
        /// </summary>
        private bool success;
        public bool Success
        {
            get { return success; }
            set
            {
                if (value != success)
                {
                    success = value;
                    OnPropertyChanged("Success");
                }
            }
        }

        private bool showMask;
        public bool ShowMask
        {
            get { return showMask; }
            set
            {
                if (value != showMask)
                {
                    showMask = value;
                    OnPropertyChanged("ShowMask");
                }
            }
        }

        private bool uploading;
        public bool Uploading
        {
            get { return uploading; }
            set
            {
                if (value != uploading)
                {
                    uploading = value;
                    OnPropertyChanged("Uploading");
                }
            }
        }

        private bool showUploadProgress;
        public bool ShowUploadProgress
        {
            get { return showUploadProgress; }
            set
            {
                if (value != showUploadProgress)
                {
                    showUploadProgress = value;
                    OnPropertyChanged("ShowUploadProgress");
                }
            }
        }

        private List<UploadEmailViewModel> uploadViewModels;
        public List<UploadEmailViewModel> UploadViewModels
        {
            get { return uploadViewModels; }
            set
            {
                if (value != uploadViewModels)
                {
                    uploadViewModels = value;
                    OnPropertyChanged("UploadViewModels");
                }
            }
        }

        /// <summary>
        /// Holds text such as "3 / 5" while uploading, then "Complete" or "Cancelled".
        /// </summary>
        private string uploadProgress;
        public string UploadProgress
        {
            get { return uploadProgress; }
            set
            {
                if (value != uploadProgress)
                {
                    uploadProgress = value;
                    OnPropertyChanged("UploadProgress");
                }
            }
        }

        private string actionAlias;
        public string ActionAlias
        {
            get { return actionAlias; }
            set
            {
                if (value != actionAlias)
                {
                    actionAlias = value;
                    OnPropertyChanged("ActionAlias");
                }
            }
        }

        private readonly FenvirexApi api;
        /// <summary>
        /// Starts as the list passed to the constructor; AssignEmails replaces it whenever an
        /// active explorer exists.
        /// </summary>
        private List<MailWrapper> mailItems;

        private ActionExplorerViewModel actionExplorerViewModel;
        public ActionExplorerViewModel ActionExplorerViewModel
        {
            get { return actionExplorerViewModel; }
            set
            {
                if (value != actionExplorerViewModel)
                {
                    actionExplorerViewModel = value;
                    OnPropertyChanged("ActionExplorerViewModel");
                }
            }
        }

        private List<UploadEmailViewModel> failedUploads;
        public List<UploadEmailViewModel> FailedUploads
        {
            get { return failedUploads; }
            set
            {
                if (value != failedUploads)
                {
                    failedUploads = value;
                    OnPropertyChanged("FailedUploads");
                }
            }
        }

        internal MultiAssociateActionViewModel(FenvirexApi api, ActionExplorerViewModel actionExplorerViewModel, List<MailWrapper> mailItems)
        {
            this.api = api;

            // Read once here, so the alias stays as it was at construction.
            this.ActionAlias = api.ActionAlias;
            this.ActionExplorerViewModel = actionExplorerViewModel;

            this.mailItems = mailItems;
        }

        internal async Task AssignEmails()
        {
            // This local shadows the field and is copied into it only when an explorer exists;
            // without one, the constructor's list is used unchanged.
            var mailItems = new List<MailWrapper>();
            var explorer = Globals.ThisAddIn.Application.ActiveExplorer();
            if (explorer != null)
            {
                var selection = explorer.Selection;
                // The Outlook Selection collection is 1-based, so the loop runs from 1 through
                // Count inclusive.
                for (int i = 1; i <= selection.Count; i++)
                {
                    // The as-cast gives null for selected items that are not MailItem, so those
                    // items are skipped.
                    Microsoft.Office.Interop.Outlook.MailItem mailItem = selection[i] as Microsoft.Office.Interop.Outlook.MailItem;
                    if (mailItem != null)
                    {
                        var wrapper = new MailWrapper(mailItem);
                        mailItems.Add(wrapper);
                    }

                    mailItem = null;
                }

                this.mailItems = mailItems;
            }

            if (!this.mailItems.Any())
            {
                ShowMessage("No mail items selected");
                return;
            }

            // Only an ActionListViewModel counts as a chosen action; any other selected node, or
            // none, gives the "No action selected" message.
            var selected = this.ActionExplorerViewModel.SelectedItem as Common.UI.ViewModels.ActionListViewModel;
            if (selected != null)
            {
                var actionId = selected.ActionId;
                var actionName = selected.ActionName;

                // Every mail is paired with the same action id and name; ToList fixes the list
                // that UploadEmails walks and counts.
                this.UploadViewModels = this.mailItems.Select(m => new UploadEmailViewModel(this.api, m, actionId, actionName)).ToList();

                // Cleared so that failures from an earlier run are not shown while this run is in
                // progress.
                this.FailedUploads = new List<UploadEmailViewModel>();

                await this.UploadEmails();
            }
            else
            {
                ShowMessage("No action selected");
            }
        }


        // WPF's MessageBox is kept out of AssignEmails, so it runs where only this message would
        // need WPF.
        private static void ShowMessage(string text)
        {
            MessageBox.Show(text);
        }

        private async Task UploadEmails()
        {
            this.ShowUploadProgress = true;

            this.Uploading = true;
            this.ShowMask = true;

            this.Success = true;

            List<UploadEmailViewModel> failed = new List<UploadEmailViewModel>();

            int progressCount = 0;
            // Uploads run strictly one at a time. A cancel requested during an upload lets that
            // upload finish, and every later item is marked Cancelled without calling Upload.
            // Example: with 5 items and a cancel during item 2, item 2 completes, items 3–5 are
            // listed as failed, and the progress moves from "2 / 5" to "Cancelled".
            foreach (var uvm in this.UploadViewModels)
            {
                if (this.Cancelling)
                {
                    uvm.Cancelled = true;
                    uvm.Status = "Cancelled";

                    failed.Add(uvm);
                    this.Success = false;
                    // Subscribing lets a later change to this item's Success property restore the
                    // overall Success through Uvm_PropertyChanged.
                    uvm.PropertyChanged += Uvm_PropertyChanged;
                }
                else
                {
                    progressCount++;
                    // Shows the position of the item about to upload; for example, the third of
                    // five items shows "3 / 5" while it uploads.
                    SetUploadProgress(progressCount, this.UploadViewModels.Count);
                    var result = await uvm.Upload();
                    if (!result)
                    {
                        failed.Add(uvm);
                        this.Success = false;
                        uvm.PropertyChanged += Uvm_PropertyChanged;
                    }
                }
            }

            if (this.Cancelling)
            {
                this.UploadProgress = "Cancelled";
                this.Cancelling = false;
            }
            else
            {
                this.UploadProgress = "Complete";
            }

            // FailedUploads is replaced only after the loop, and Uploading is cleared last, after
            // the outcome is set.
            this.FailedUploads = failed;
            this.Uploading = false;
        }

        private void Uvm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Success")
            {
                // Success is restored only when every item in FailedUploads now reports Success;
                // this handler never sets Success to false.
                if (this.FailedUploads.All(u => u.Success))
                {
                    this.Success = true;
                }
            }
        }

        private void SetUploadProgress(int current, int total)
        {
            this.UploadProgress = current + " / " + total;
        }


        /// <summary>
        /// Takes effect only at the next item boundary in UploadEmails, not in the middle of an
        /// upload.
        /// </summary>
        internal void CancelUpload()
        {
            this.Cancelling = true;
        }

        public void Cleanup()
        {
        }
    }
}
