/*
 * Drives a document explorer in one of three modes: opening a document, saving the open file, or
 * saving an email's attachments. Mode is fixed at construction. Browsing flows through OpenItem
 * and the navigation model into SetCurrentItem, which loads action contents and restores search
 * paging. Searches get increasing ids, and a cancellation token and requestLock are shared with
 * page loading so that stale results are dropped. Saving checks the current folder for name
 * clashes and fills Conflicts, which ResolveNameConflicts settles before documents are created or
 * the save event is raised. SetInitialAction is called once after construction to open the
 * starting action.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenvirex.Api.Rest.Core.Helpers;
using Fenvirex.Api.Rest.Core.Messages.Responses;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.UI.Interfaces;

namespace Fenvirex.Office.Common.UI.ViewModels
{
    /// <summary>
    /// View model of the document explorer: finds actions, browses their folders and documents, and
    /// either opens a document (OpenFromFenvirex) or saves into the current folder, the open file
    /// (SaveToFenvirex) or an email's attachments (SaveDocumentViewModel per attachment).
    /// </summary>
    public class DocumentExplorerViewModel : ViewModelBase
    {
        #region Events

        public delegate void OpenFromFenvirexEventHandler(string id, string url, string file, string fileName);
        public event OpenFromFenvirexEventHandler OpenFromFenvirex;

        /// <summary>
        /// The receiver gets the target document's URL, the selected file type and the open file.
        /// The file is null in the attachment and action modes.
        /// </summary>
        public delegate void SaveToFenvirexEventHandler(string url, ISaveFileType saveFileType, IFile file);
        public event SaveToFenvirexEventHandler SaveToFenvirex;

        #endregion

        #region Fields

        private readonly FenvirexApi api;
        private readonly IFile file;
        private readonly DocumentExplorerType explorerType;
        private readonly string initialActionId;
        /// <summary>
        /// Serializes searches and page loads, so a page cannot be appended while a new search is
        /// replacing currentSearch.
        /// </summary>
        private readonly AsyncLock requestLock = new AsyncLock();
        /// <summary>
        /// Replaced on every search, after the previous token is cancelled.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Item2 is the latest response, whose Paging drives loading more results; Item3 is the id
        /// of the search it belongs to; Item1 is carried along unchanged.
        /// </summary>
        private Tuple<string, ApiResourceResponse<object>, int> currentSearch;
        /// <summary>
        /// Each search takes the next id. Results whose id no longer matches this field are
        /// dropped.
        /// </summary>
        private int searchId;
        private bool saveCancelled;
        private bool loadingMoreResults;
        private IDocumentExplorerItem selectedItem;

        #endregion

        #region Properties

        public List<ISaveFileType> FileTypes { get; private set; }

        /// <summary>
        /// One per attachment to save; the name conflicts and the save status are shown from these.
        /// </summary>
        public ObservableCollection<SaveDocumentViewModel> Attachments { get; private set; }

        /// <summary>
        /// Only the attachment constructor sets Attachments, so a non-null value marks attachment
        /// mode.
        /// </summary>
        private bool SavingAttachments { get { return Attachments != null; } }

        public DocumentExplorerNavigationViewModel NavigationViewModel { get; private set; }

        private IDocumentExplorerItem currentItem;
        public IDocumentExplorerItem CurrentItem
        {
            get { return currentItem; }
            set { if (value != currentItem) { currentItem = value; OnPropertyChanged("CurrentItem"); } }
        }

        private ISaveFileType selectedFileType;
        public ISaveFileType SelectedFileType
        {
            get { return selectedFileType; }
            set { if (value != selectedFileType) { selectedFileType = value; OnPropertyChanged("SelectedFileType"); } }
        }

        private string documentName;
        public string DocumentName
        {
            get { return documentName; }
            set { if (value != documentName) { documentName = value; OnPropertyChanged("DocumentName"); } }
        }

        private string resultCountText;
        public string ResultCountText
        {
            get { return resultCountText; }
            set { if (value != resultCountText) { resultCountText = value; OnPropertyChanged("ResultCountText"); } }
        }

        private string statusText;
        public string StatusText
        {
            get { return statusText; }
            set { if (value != statusText) { statusText = value; OnPropertyChanged("StatusText"); } }
        }

        private ObservableCollection<SaveDocumentViewModel> conflicts;
        public ObservableCollection<SaveDocumentViewModel> Conflicts
        {
            get { return conflicts; }
            set { if (value != conflicts) { conflicts = value; OnPropertyChanged("Conflicts"); } }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Opens a document of one of the given types.
        /// </summary>
        public DocumentExplorerViewModel(FenvirexApi api, List<ISaveFileType> fileTypes)
            : this(api, DocumentExplorerType.Open, fileTypes, null)
        {
        }

        /// <summary>
        /// Saves the open file as a new document, starting in the default action when one is given.
        /// </summary>
        public DocumentExplorerViewModel(FenvirexApi api, IFile file, List<ISaveFileType> fileTypes, string defaultActionId, string defaultDocumentName = null)
            : this(api, DocumentExplorerType.Save, fileTypes, defaultActionId)
        {
            this.file = file;
            // The explicit name wins; otherwise the file's name without its extension is used.
            // SetDocumentName then appends the selected type's extension, so "Report.docx" comes
            // back as "Report.docx" when the selected type is .docx.
            DocumentName = defaultDocumentName ?? (file != null ? Path.GetFileNameWithoutExtension(file.Name) : null);
            SetDocumentName();
        }

        /// <summary>
        /// Saves an email's attachments into a folder of the action.
        /// </summary>
        public DocumentExplorerViewModel(FenvirexApi api, List<object> attachments, string actionId)
            : this(api, DocumentExplorerType.Save, null, actionId)
        {
            Attachments = new ObservableCollection<SaveDocumentViewModel>(
                attachments.Select(a => new SaveDocumentViewModel(a, (string)((dynamic)a).displayName)));
        }

        /// <summary>
        /// Opens (save false) any document of the action.
        /// </summary>
        public DocumentExplorerViewModel(FenvirexApi api, bool save, string actionId)
            : this(api, save ? DocumentExplorerType.Save : DocumentExplorerType.Open, null, actionId)
        {
        }

        private DocumentExplorerViewModel(FenvirexApi api, DocumentExplorerType type, List<ISaveFileType> fileTypes, string actionId)
        {
            this.api = api;
            explorerType = type;
            FileTypes = fileTypes ?? new List<ISaveFileType>();
            // The first file type is preselected; it is null when there are no file types.
            SelectedFileType = FileTypes.FirstOrDefault();
            initialActionId = actionId;
            Conflicts = new ObservableCollection<SaveDocumentViewModel>();

            NavigationViewModel = new DocumentExplorerNavigationViewModel();
            // Navigation done in the navigation model itself, such as going back, reaches
            // SetCurrentItem through this handler.
            NavigationViewModel.NavigationItemChanged += NavigationViewModel_NavigationItemChanged;
        }

        #endregion

        #region Browsing

        /// <summary>
        /// Shows the action given at construction, if any.
        /// </summary>
        public async Task SetInitialAction()
        {
            if (string.IsNullOrEmpty(initialActionId))
            {
                return;
            }

            var response = await api.Resources.Actions.Get(initialActionId, new Dictionary<string, string>
            {
                { "include", "assignedTo,actionType,primaryParticipants" }
            });

            // If the action is not found or the request fails, the explorer stays empty.
            if (response != null && response.Success && response.Resources.Any())
            {
                await OpenItem(new ActionListViewModel(response.Resources.First(), api));
            }
        }

        private IEnumerable<string> Extensions
        {
            // Null rather than an empty list when no file types are set, as in the action
            // constructors.
            get { return FileTypes.Any() ? FileTypes.Select(t => t.Extension).ToList() : null; }
        }

        public void SelectItem(IDocumentExplorerItem item)
        {
            selectedItem = item;

            // Picking a document while saving takes its name, like a file dialog.
            var document = item as DocumentViewModel;
            // Attachments keep their own names, so picking a document doesn't rename them.
            if (document != null && explorerType == DocumentExplorerType.Save && !SavingAttachments)
            {
                DocumentName = document.DocumentName;
                SetDocumentName();
            }
        }

        /// <summary>
        /// Double-click: opens a document, or goes into an action, folder or search result.
        /// </summary>
        public async Task PerformItemAction(IDocumentExplorerItem item)
        {
            var document = item as DocumentViewModel;
            if (document == null)
            {
                await OpenItem(item);
            }
            else if (explorerType == DocumentExplorerType.Open)
            {
                OnOpenFromFenvirex(document.DocumentId, document.SharepointUrl, document.File, document.DocumentName);
            }
            else
            {
                // In save mode, a double-click on a document only selects it, which takes its
                // name.
                SelectItem(document);
            }
        }

        private async Task OpenItem(IDocumentExplorerItem item)
        {
            // The navigation model is updated first, then the item is shown directly.
            NavigationViewModel.SelectItem(item);
            await SetCurrentItem(item);
        }

        private async void NavigationViewModel_NavigationItemChanged(IDocumentExplorerItem item)
        {
            await SetCurrentItem(item);
        }

        private async Task SetCurrentItem(IDocumentExplorerItem item)
        {
            CurrentItem = item;
            // Selection is cleared so that the button never acts on an item from the previous
            // view.
            selectedItem = null;

            var searchResults = item as SearchResultsViewModel;
            if (searchResults != null)
            {
                // Going back to a search brings back its paging for LoadMoreResultsAsync.
                currentSearch = searchResults.Search;
                // Restores the revisited search's id. Any newer search still running therefore
                // becomes stale, and its results are dropped.
                searchId = currentSearch.Item3;
                SetResultsInfo();
            }

            var action = item as ActionListViewModel;
            if (action != null)
            {
                // Action contents are loaded filtered to the allowed extensions.
                await action.LoadContents(Extensions);
            }
        }

        #endregion

        #region Search

        /// <summary>
        /// Searches actions; a search started later makes the results of this one stale.
        /// </summary>
        public async Task SearchActions(string searchText)
        {
            // The id is taken and the running search cancelled before the blank check, so clearing
            // the search box still stops an earlier search.
            int id = IncrementSearch();

            if (string.IsNullOrWhiteSpace(searchText))
            {
                return;
            }

            using (await requestLock.LockAsync())
            {
                // Checked again after the lock is acquired, because a newer search may have
                // started during the wait.
                if (id != searchId)
                {
                    return;
                }

                var results = await api.Resources.Actions.Search(searchText, id, cts.Token);
                // Checked again after the awaited request, for the same reason.
                if (id == searchId)
                {
                    currentSearch = results;
                    // A failed response still opens a results view, with null resources.
                    var viewModel = new SearchResultsViewModel(results.Item2.Success ? results.Item2.Resources : null, api, currentSearch);
                    await OpenItem(viewModel);
                }
            }
        }

        /// <summary>
        /// Appends the next page of the current search.
        /// </summary>
        public async Task LoadMoreResultsAsync()
        {
            var results = CurrentItem as SearchResultsViewModel;
            // Stops a second load from starting while one is running, and does nothing outside a
            // search results view.
            if (loadingMoreResults || currentSearch == null || results == null)
            {
                return;
            }

            loadingMoreResults = true;
            int id = currentSearch.Item3;

            using (await requestLock.LockAsync())
            {
                Paging paging = currentSearch.Item2.Paging;
                // Example: page 2 of 5 loads page 3; on the last page nothing is requested.
                if (id == searchId && paging != null && paging.Page < paging.PageCount)
                {
                    var nextResults = await currentSearch.Item2.GetNextPage();
                    if (id == searchId && nextResults != null && nextResults.Success)
                    {
                        // The new tuple holds the newest response, so its Paging points at the
                        // page after this one.
                        currentSearch = new Tuple<string, ApiResourceResponse<object>, int>(currentSearch.Item1, nextResults, id);
                        // Stored on the results view as well, so SetCurrentItem restores it when
                        // the user comes back.
                        results.Search = currentSearch;
                        results.AddResults(nextResults.Resources);
                        SetResultsInfo();
                    }
                }
            }

            loadingMoreResults = false;
        }

        private int IncrementSearch()
        {
            // Interlocked gives each call a distinct id.
            int id = Interlocked.Increment(ref searchId);
            cts.Cancel();
            cts = new CancellationTokenSource();
            return id;
        }

        private void SetResultsInfo()
        {
            Paging paging = currentSearch.Item2.Paging;
            // Counts the loaded items against the total. With 25 loaded out of 112 in several
            // pages, this gives "25 of 112 results"; a single page with one item gives "1 result".
            int count = CurrentItem.Contents.Count;
            if (paging != null && paging.PageCount > 1)
            {
                ResultCountText = count + " of " + paging.RecordCount + " results";
            }
            else
            {
                ResultCountText = count + (count == 1 ? " result" : " results");
            }
        }

        #endregion

        #region Open / Save

        /// <summary>
        /// Keeps the name typed and gives it the extension of the chosen file type.
        /// </summary>
        public void SetDocumentName()
        {
            if (SelectedFileType == null || string.IsNullOrEmpty(DocumentName))
            {
                return;
            }

            var name = DocumentName;
            // Only a known extension is replaced. With types .docx and .pdf and .docx selected,
            // "Letter.pdf" becomes "Letter.docx", while "Letter.txt" becomes "Letter.txt.docx".
            if (FileTypes.Any(t => name.EndsWith(t.Extension, StringComparison.OrdinalIgnoreCase)))
            {
                name = Path.GetFileNameWithoutExtension(name);
            }
            DocumentName = name + SelectedFileType.Extension;
        }

        /// <summary>
        /// The Open/Save button: opens the selected document, or saves into the folder shown.
        /// </summary>
        public async Task PerformButtonAction(string fileName)
        {
            // In open mode, the button acts like a double-click on the selected item.
            if (explorerType == DocumentExplorerType.Open)
            {
                if (selectedItem != null)
                {
                    await PerformItemAction(selectedItem);
                }
                return;
            }

            // Documents are saved into an action or one of its folders.
            if (!(CurrentItem is ActionListViewModel) && !(CurrentItem is DocumentFolderViewModel))
            {
                StatusText = "Choose a folder to save to";
                return;
            }

            StatusText = "";
            if (SavingAttachments)
            {
                await CheckAttachmentConflicts();
                return;
            }

            // The typed name replaces the current one and then gets the selected type's extension.
            DocumentName = fileName;
            SetDocumentName();
            if (string.IsNullOrWhiteSpace(DocumentName))
            {
                StatusText = "Enter a file name";
                return;
            }

            var existing = await FindDocument(DocumentName);
            if (existing != null)
            {
                // The clash is shown for the user to resolve, and nothing is saved yet. The
                // conflict carries the existing document's id.
                Conflicts = new ObservableCollection<SaveDocumentViewModel> { new SaveDocumentViewModel(existing, DocumentName, existing.id.ToString()) };
                return;
            }

            await CreateDocument(DocumentName);
        }

        /// <summary>
        /// OK on the name conflicts: each one is replaced or saved under a free name.
        /// </summary>
        public async Task ResolveNameConflicts()
        {
            if (SavingAttachments)
            {
                foreach (var conflict in Conflicts)
                {
                    // A conflict with neither Replace nor AutoRename chosen is skipped.
                    conflict.Cancelled = !conflict.Replace && !conflict.AutoRename;
                    if (!conflict.Replace && conflict.AutoRename)
                    {
                        conflict.Name = await GetFreeName(conflict.Name);
                        // Clearing the id marks the renamed attachment as new rather than a
                        // replacement.
                        conflict.Id = null;
                    }
                }
                await SaveAttachments();
                return;
            }

            var document = Conflicts.FirstOrDefault();
            // If neither option was chosen, nothing happens and the conflict stays listed.
            if (document == null || (!document.Replace && !document.AutoRename))
            {
                return;
            }

            if (document.Replace)
            {
                // Replacing raises the save event with the existing document's URL, so the file is
                // saved over that document.
                OnSaveToFenvirex((string)document.Document.sharepointUrl);
            }
            else
            {
                DocumentName = await GetFreeName(document.Name);
                await CreateDocument(DocumentName);
            }
        }

        public void CancelResolveConflicts()
        {
            Conflicts = new ObservableCollection<SaveDocumentViewModel>();
        }

        /// <summary>
        /// Stops the attachments not yet saved.
        /// </summary>
        public void CancelSave()
        {
            // Read between conflicts in SaveAttachments; a copy request already sent is not
            // interrupted.
            saveCancelled = true;
        }

        private async Task CreateDocument(string name)
        {
            // Creates the document in the folder and action shown, and raises the save event with
            // the new document's URL.
            var response = await api.Resources.Documents.CreateDocumentAsync(name, CurrentItem.FolderId, CurrentItem.ActionId);
            if (response != null && response.Success && response.Resources != null && response.Resources.Any())
            {
                OnSaveToFenvirex((string)response.Resources.First().sharepointUrl);
            }
            else
            {
                StatusText = "Unable to create the document";
            }
        }

        private async Task<dynamic> FindDocument(string name)
        {
            // Name and extension are escaped and sent separately, so "Q3 plan.docx" is looked up
            // as "Q3%20plan" and ".docx".
            var response = await api.Resources.Documents.GetDocumentByNameActionFolder(
                Uri.EscapeDataString(Path.GetFileNameWithoutExtension(name)), Uri.EscapeDataString(Path.GetExtension(name)),
                CurrentItem.FolderId, CurrentItem.ActionId);
            return response != null && response.Success ? response.Resources.FirstOrDefault() : null;
        }

        /// <summary>
        /// "name (2).ext", "name (3).ext" ... until the name is free in the folder.
        /// </summary>
        private async Task<string> GetFreeName(string name)
        {
            var baseName = Path.GetFileNameWithoutExtension(name);
            var extension = Path.GetExtension(name);
            // Example: for "Report.docx", it tries "Report (2).docx", then "Report (3).docx", and
            // so on, with one lookup request per try.
            for (int i = 2; ; i++)
            {
                var candidate = baseName + " (" + i + ")" + extension;
                if (await FindDocument(candidate) == null)
                {
                    return candidate;
                }
            }
        }

        private async Task CheckAttachmentConflicts()
        {
            // One request covers every attachment. Names are sent without extensions and
            // deduplicated, so "a.pdf" and "a.docx" query "a" once, and matches are made on name
            // plus extension below.
            var response = await api.Resources.Documents.GetDocumentsByNamesActionFolder(
                Attachments.Select(a => Uri.EscapeDataString(Path.GetFileNameWithoutExtension(a.Name))).Distinct(), CurrentItem.FolderId, CurrentItem.ActionId);
            var existing = response != null && response.Success ? response.Resources : new List<dynamic>();

            foreach (var attachment in Attachments)
            {
                // Name and extension are compared together, ignoring case, against the
                // attachment's full name.
                var document = existing.FirstOrDefault(d => string.Equals((string)(d.name + d.extension), attachment.Name, StringComparison.OrdinalIgnoreCase));
                attachment.Id = document != null ? document.id.ToString() : null;
            }

            // With no clashes, the attachments are saved at once; otherwise the clashes are shown
            // and saving waits for ResolveNameConflicts.
            Conflicts = new ObservableCollection<SaveDocumentViewModel>(Attachments.Where(a => a.Id != null));
            if (Conflicts.Any())
            {
                return;
            }

            await SaveAttachments();
        }

        /// <summary>
        /// Copies the attachments without a conflict in one request, then saves the resolved ones one
        /// by one (replace or new name).
        /// </summary>
        private async Task SaveAttachments()
        {
            // Reset on each run, so a cancel from an earlier run doesn't stop this one.
            saveCancelled = false;

            // Auto-renamed attachments also have a null id, but they stay in Conflicts, so they
            // are saved one by one below and not in the bulk copy.
            var copies = Attachments.Where(a => a.Id == null && !a.Cancelled && !Conflicts.Contains(a)).ToList();
            if (copies.Any())
            {
                copies.ForEach(a => a.Saving = true);
                var response = await api.Resources.Documents.CopyFilesFromResourceAsync(
                    copies.ToDictionary(a => (string)(a.Document.file + ";" + a.Name), a => a.Name), CurrentItem.FolderId, CurrentItem.ActionId);
                var success = response != null && response.Success && response.Resources != null;
                foreach (var copy in copies)
                {
                    // One response decides the status of every attachment in the bulk copy.
                    copy.Success = success;
                    copy.Failed = !success;
                    copy.Status = success ? "Success" : "Failed";
                    copy.Saving = false;
                }
            }

            foreach (var conflict in Conflicts.Where(c => !c.Cancelled))
            {
                // Once CancelSave has been called, every remaining conflict is marked Cancelled
                // instead of being saved.
                if (saveCancelled)
                {
                    conflict.Cancelled = true;
                    conflict.Status = "Cancelled";
                    continue;
                }
                await conflict.Save(api, CurrentItem);
            }
        }

        private void OnOpenFromFenvirex(string id, string url, string file, string fileName)
        {
            // Copying to a local prevents the handler from becoming null between the check and the
            // call.
            var handler = OpenFromFenvirex;
            if (handler != null)
            {
                handler(id, url, file, fileName);
            }
        }

        private void OnSaveToFenvirex(string url)
        {
            var handler = SaveToFenvirex;
            if (handler != null)
            {
                handler(url, SelectedFileType, file);
            }
        }

        #endregion
    }
}
