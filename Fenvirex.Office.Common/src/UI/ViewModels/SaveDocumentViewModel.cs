/*
 * Holds the state of a single document save so the UI can bind to it, and sends that save to the
 * API. Each bindable property raises a change notification only when its value actually changes. A
 * caller builds the model with the document and name, then calls the public Save with the API
 * client and target item. Both are stored, so Retry can later rerun the private Save without them.
 * The private Save either updates an existing document by Id or creates a new one, then sets
 * Success, Failed, Status and Saving from the outcome.
 */
using System;
using System.Threading.Tasks;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Api.Resources;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.UI.Interfaces;

namespace Fenvirex.Office.Common.UI.ViewModels
{
    public class SaveDocumentViewModel : ViewModelBase
    {

        /// <summary>
        /// Picks the branch in the private Save: true updates the document with this Id, false
        /// creates a new document.
        /// </summary>
        private bool replace;
        private bool autoRename;
        private string id;
        private string name;
        private bool saving;
        private bool success;
        private bool failed;
        private bool cancelled;
        private string status;
        /// <summary>
        /// Keeps the name passed to the constructor, because Name can be changed afterwards.
        /// </summary>
        public string OldName;
        /// <summary>
        /// Set only by the public Save and reused by Retry. If Retry runs first, api is null, the
        /// call throws inside the try, and the save ends as failed.
        /// </summary>
        private FenvirexApi api;
        private IDocumentExplorerItem currentItem;


        public bool Replace
        {
            get { return replace; }
            set
            {
                if (value != replace)
                {
                    replace = value;
                    OnPropertyChanged("Replace");
                }
            }
        }

        public bool AutoRename
        {
            get { return autoRename; }
            set
            {
                if (value != autoRename)
                {
                    autoRename = value;
                    OnPropertyChanged("AutoRename");
                }
            }
        }
        public string Id
        {
            get { return id; }
            set
            {
                if (value != id)
                {
                    id = value;
                    OnPropertyChanged("Id");
                }
            }
        }
        public string Name
        {
            get { return name; }
            set
            {
                if (value != name)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        public bool Saving
        {
            get { return saving; }
            set
            {
                if (value != saving)
                {
                    saving = value;
                    OnPropertyChanged("Saving");
                }
            }
        }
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
        public bool Failed
        {
            get { return failed; }
            set
            {
                if (value != failed)
                {
                    failed = value;
                    OnPropertyChanged("Failed");
                }
            }
        }
        public bool Cancelled
        {
            get { return cancelled; }
            set
            {
                if (value != cancelled)
                {
                    cancelled = value;
                    OnPropertyChanged("Cancelled");
                }
            }
        }
        public string Status
        {
            get { return status; }
            set
            {
                if (value != status)
                {
                    status = value;
                    OnPropertyChanged("Status");
                }
            }
        }
        /// <summary>
        /// Dynamic, so its file member is resolved at runtime; if it is missing, the bind error is
        /// caught as a failed save.
        /// </summary>
        public dynamic Document { get; set; }

        /// <summary>
        /// Replace stays false, so by default a save creates a new document unless Replace is set
        /// before saving.
        /// </summary>
        public SaveDocumentViewModel(dynamic document, string name, string id = null)
        {
            Name = name;
            OldName = name;
            AutoRename = true;
            Document = document;
            Id = id;
        }

        /// <summary>
        /// Clears the previous failure state so bound UI resets before the new attempt. Success is
        /// not cleared here but is overwritten by Save.
        /// </summary>
        public async Task Retry()
        {
            Status = "";
            Cancelled = false;
            Failed = false;
            await Save();
        }

        public async Task<bool> Save(FenvirexApi api, IDocumentExplorerItem currentItem)
        {
            this.api = api;
            this.currentItem = currentItem;
            return await Save();
        }

        /// <summary>
        /// Saving stays true for the whole API call.
        /// </summary>
        private async Task<bool> Save()
        {
            try
            {
                Saving = true;


                if (Replace)
                {
                    // The payload joins file and name with a semicolon; for example, file "abc"
                    // and Name "Report" give "abc;Report".
                    var response = await api.Resources.Documents.UpdateDocumentAsync(Id, Document.file + ";" + Name);
                    // Counts as success only when the call succeeded and returned non-null
                    // resources.
                    Success = response.Success && response.Resources != null;
                }
                else
                {
                    // Places the new document in the current item's folder and action.
                    var response =
                        await
                            api.Resources.Documents.CreateDocumentAsync(Name,
                                Document.file + ";" + Name, currentItem.FolderId,
                                currentItem.ActionId);
                    Success = response.Success && response.Resources != null;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into a failed result rather than passed to
                // the caller.
                ErrorHelper.LogException(ex, "Error saving document");
                Success = false;
            }

            // Saving is cleared last, after Failed and Status, so the result is already in place
            // when the busy flag drops.
            Failed = !Success;
            Status = Success ? "Success" : "Failed";
            Saving = false;
            return Success;
        }
    }
}
