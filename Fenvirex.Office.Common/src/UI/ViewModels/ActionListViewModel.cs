using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.UI.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenvirex.Office.Common.UI.ViewModels
{
    /// <summary>
    /// Wrapper for actions to be displayed in a list.
    /// </summary>
    public class ActionListViewModel : ViewModelBase, IDocumentExplorerItem
    {
        /// <summary>
        /// The fenvirex API.
        /// </summary>
        private FenvirexApi api;

        /// <summary>
        /// The contents in the list.
        /// </summary>
        private List<IDocumentExplorerItem> contents;

        /// <summary>
        /// Whether the contents are currently being loaded.
        /// </summary>
        private bool loadingContents;

        /// <summary>
        /// Gets the action identifier.
        /// </summary>
        /// <value>
        /// The action identifier.
        /// </value>
        public string ActionId { get; private set; }

        /// <summary>
        /// Gets the folder identifier.
        /// </summary>
        /// <value>
        /// The folder identifier.
        /// </value>
        public string FolderId { get; private set; }

        /// <summary>
        /// Gets the document identifier.
        /// </summary>
        /// <value>
        /// The document identifier.
        /// </value>
        public string DocumentId { get; private set; }

        /// <summary>
        /// Gets or sets the contents.
        /// </summary>
        /// <value>
        /// The contents.
        /// </value>
        public List<IDocumentExplorerItem> Contents
        {
            get
            {
                return this.contents;
            }
            set
            {
                if (value != this.contents)
                {
                    this.contents = value;
                    this.OnPropertyChanged("Contents");
                }
            }
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>
        /// The parent.
        /// </value>
        public IDocumentExplorerItem Parent { get; set; }

        /// <summary>
        /// The action.
        /// </summary>
        private dynamic action;

        /// <summary>
        /// Loads the contents of the list.
        /// </summary>
        /// <param name="extensions">The file extensions to restrict the documents to, or null for all.</param>
        /// <returns></returns>
        public async Task LoadContents(IEnumerable<string> extensions)
        {
            // Contents load only once. A later call with other extensions returns at once and
            // keeps the first result.
            if (this.Contents == null)
            {
                this.LoadingContents = true;

                // Only the first 200 folders are asked for. A folder outside that page is missing
                // from the tree, and so is everything below it.
                var folders = await this.api.Resources.ActionFolders.GetAll(new Dictionary<string, string> { { "action", this.ActionId }, { "pageSize", "200" } }, null, "");

                var topLevelItems = new List<IDocumentExplorerItem>();
                List<DocumentFolderViewModel> folderViewModels = null;
                if (folders != null && folders.Any())
                {
                    // All folder view models are built before any linking, so a child can find its
                    // parent whatever order the server returns them in.
                    folderViewModels = folders.Select(f => new DocumentFolderViewModel(f, this.ActionId)).ToList();
                    foreach (var folder in folderViewModels)
                    {
                        if (folder.ParentId != null)
                        {
                            // SingleOrDefault throws if two folders share an id. A folder whose
                            // parent was not returned is left out of the tree.
                            var parent = folderViewModels.SingleOrDefault(f => f.FolderId == folder.ParentId);
                            if (parent != null)
                            {
                                folder.Parent = parent;
                                parent.Contents.Add(folder);
                            }
                        }
                        else
                        {
                            // Top-level folders hang directly under this action, so their Parent
                            // is this list.
                            folder.Parent = this;
                            topLevelItems.Add(folder);
                        }
                    }
                }

                var filter = "action = " + this.ActionId + " AND isDeleted = 'F'";
                if (extensions != null)
                {
                    filter = filter + " AND extension iin (" + string.Join(",", extensions.Select(e => "'" + e + "'")) + ")";
                }

                // Newest first, capped at 200. Each folder therefore lists its documents newest
                // first, and older documents beyond the cap never appear.
                var documents = await this.api.Resources.Documents.GetAll(new Dictionary<string, string> { { "filter", filter }, { "pageSize", "200" }, { "sort", "-modifiedTimestamp" } }, null, "");

                if (documents != null && documents.Any())
                {
                    var documentViewModels = documents.Select(d => new DocumentViewModel(d, this.ActionId)).ToList();
                    foreach (var document in documentViewModels)
                    {
                        // Template documents are kept out of the tree altogether.
                        if (document.Status.Equals("Template"))
                        {
                            continue;
                        }

                        // A document in a folder that was not loaded is dropped, not moved to the
                        // root.
                        if (document.FolderId != null)
                        {
                            if (folderViewModels != null)
                            {
                                var parent = folderViewModels.SingleOrDefault(f => f.FolderId == document.FolderId);
                                if (parent != null)
                                {
                                    document.Parent = parent;
                                    parent.Contents.Add(document);
                                }
                            }
                        }
                        else
                        {
                            // Documents without a folder sit at the top level next to the root
                            // folders.
                            document.Parent = this;
                            topLevelItems.Add(document);
                        }
                    }
                }

                // This has to run after the tree is complete and before Contents is assigned, so
                // the first view of the folders already shows their dates.
                this.UpdateModifiedDateRecursively(topLevelItems);

                // Assigning a new list raises the change notification. Adding to the old list in
                // place would not.
                this.Contents = new List<IDocumentExplorerItem>(topLevelItems);

                this.LoadingContents = false;
            }
        }

        /// <summary>
        /// Returns the latest modification time in the subtree, or null when no item has a parsable
        /// time. A folder with no dated items keeps its previous DateModified.
        /// </summary>
        private DateTime? UpdateModifiedDateRecursively(List<IDocumentExplorerItem> contents)
        {
            var modifyDates = new List<DateTime>();

            foreach (var item in contents)
            {
                if(item is DocumentFolderViewModel)
                {
                    var folder = item as DocumentFolderViewModel;
                    // The walk is depth first, so a nested folder's latest date also counts toward
                    // every folder above it.
                    var modifyDate = this.UpdateModifiedDateRecursively(folder.Contents);
                    if(modifyDate.HasValue)
                    {
                        // ConvertTimeToUtc treats an unspecified kind as local time, and "u" gives
                        // a sortable form such as "2020-03-05 14:00:00Z".
                        var formattedDate = TimeZoneInfo.ConvertTimeToUtc(modifyDate.Value).ToString("u");
                        folder.DateModified = DateHelper.FormatDateTime(formattedDate);
                        modifyDates.Add(modifyDate.Value);
                    }
                }else{
                    var doc = item as DocumentViewModel;
                    DateTime modified;
                    // Timestamps that cannot be parsed are skipped and do not affect the folder
                    // date.
                    if(doc != null && DateTime.TryParse(doc.ModifiedTimestamp, out modified))
                    {
                        modifyDates.Add(modified);
                    }
                }
            }

            // Max over the files and subfolders, for example 10:00 and 12:30 give 12:30.
            if(modifyDates.Any())
                return modifyDates.Max();
            return null;
        }

        /// <summary>
        /// Gets a value indicating whether the contents are currently being loaded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if contents are being loaded; otherwise, <c>false</c>.
        /// </value>
        public bool LoadingContents
        {
            get
            {
                return this.loadingContents;
            }
            set
            {
                if (value != this.loadingContents)
                {
                    this.loadingContents = value;
                    this.OnPropertyChanged("LoadingContents");
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the action.
        /// </summary>
        /// <value>
        /// The name of the action.
        /// </value>
        public string ActionName { get; set; }

        /// <summary>
        /// Gets or sets the name of the action type.
        /// </summary>
        /// <value>
        /// The name of the action type.
        /// </value>
        public string ActionTypeName { get; set; }

        /// <summary>
        /// Gets or sets the name of the assigned participant.
        /// </summary>
        /// <value>
        /// The name of the assigned participant.
        /// </value>
        public string AssignedParticipantName { get; set; }

        /// <summary>
        /// Gets or sets the name of the primary participants.
        /// </summary>
        /// <value>
        /// The name of the primary participants.
        /// </value>
        public string PrimaryParticipants { get; set; }

        /// <summary>
        /// Gets or sets the last modified.
        /// </summary>
        /// <value>
        /// The last modified.
        /// </value>
        public string LastModified { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionListViewModel"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="api">The fenvirex API.</param>
        /// <param name="parent">The parent.</param>
        public ActionListViewModel(dynamic action, FenvirexApi api = null, IDocumentExplorerItem parent = null)
        {
            this.action = action;
            this.api = api;
            // The action must have an id. A missing id fails here when the object is created.
            this.ActionId = action.id.ToString();
            this.FolderId = null;
            this.Parent = parent;

            this.ActionName = action.name;
            // A missing action type or assignee shows as an empty string rather than null.
            this.ActionTypeName = action.actionType != null ? action.actionType.name : "";
            this.AssignedParticipantName = action.assignedTo != null ? action.assignedTo.displayName : "";

            if(action.primaryParticipants != null)
            {
                // primaryParticipants may come as a list of participant objects, whose display
                // names are joined as "A, B", or as a ready-made string.
                var participants = action.primaryParticipants as List<object>;
                if (participants != null)
                {
                    var names = participants.Select(p => ((dynamic)p).displayName).ToList();
                    this.PrimaryParticipants = string.Join(", ", names);
                }
                else
                {
                    // If it is neither a list nor a string, the cast gives null and nothing is
                    // shown.
                    this.PrimaryParticipants = action.primaryParticipants as string;
                }
            }

            // The raw timestamp is passed on to DateHelper for display, unchanged.
            this.LastModified = DateHelper.FormatDateTime((action.modifiedTimestamp));
        }
    }
}
