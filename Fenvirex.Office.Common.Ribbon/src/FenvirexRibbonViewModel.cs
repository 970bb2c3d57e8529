/*
 * Backs the ribbon for one open file and turns ribbon actions into modal dialogs, using the file,
 * the API client, the save file types and the version check. Open and save-to-new-location go
 * through a DocumentExplorerView: its view model raises OpenFromFenvirex or SaveToFenvirex while
 * the modal window is up, and the handlers then run a FileOpDialog that does the transfer. Saves
 * of an already linked file go through SaveCurrentFile or CurrentFileAfterSave to SaveToAs,
 * guarded by the shared saving flag. Version, auth and save events all end in RefreshState, so the
 * ribbon can re-read the public flags and Authorized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.Models;
using Fenvirex.Office.Common.UI.Interfaces;
using Fenvirex.Office.Common.UI.ViewModels;
using Fenvirex.Office.Common.UI.Views;

namespace Fenvirex.Office.Common.Ribbon
{
    public class FenvirexRibbonViewModel
    {
        /// <summary>
        /// Raised only through OnOpenFile, which nothing in this class calls.
        /// </summary>
        public delegate void OpenFileEventHandler(string path);

        public delegate void RefreshStateEventHandler();

        private readonly FenvirexApi api;
        private readonly List<ISaveFileType> fileTypes;
        private readonly IFile currentFile;
        private VersionCheck versionCheck;
        /// <summary>
        /// Dynamic document records that ShowDetails fetches and matches by their id member;
        /// InvalidateFileCache drops the current file's entry after a save.
        /// </summary>
        private readonly List<dynamic> documentCache;
        private TraceLogger logger;
        /// <summary>
        /// These public flags are what a RefreshState handler reads to redraw the ribbon.
        /// </summary>
        public bool UpdateRquired = false;        
        public bool UpdateAvailable = false;        
        public bool Initialized = false;
        /// <summary>
        /// True while an upload is in progress; SaveCurrentFile and CurrentFileAfterSave do nothing
        /// while it is set.
        /// </summary>
        bool saving;
        /// <summary>
        /// Set from outside; while true, FileSaved skips the upload.
        /// </summary>
        public bool Closing = false;        

        /// <summary>
        ///     Initializes a new instance of the <see cref="FenvirexRibbonViewModel" /> class.
        /// </summary>
        /// <param name="versionCheck">The version check.</param>
        /// <param name="logger">The logger.</param>
        public FenvirexRibbonViewModel(IFile file, FenvirexApi api, IEnumerable<ISaveFileType> fileTypes, VersionCheck versionCheck, TraceLogger logger)
        {
            documentCache = new List<dynamic>();
            this.logger = logger;
            this.fileTypes = fileTypes.ToList();
            this.api = api;
            this.versionCheck = versionCheck;
            this.versionCheck.UpdateRequired += versionCheck_UpdateRequired;
            this.api.AuthChanged += api_AuthChanged;
            currentFile = file;
            currentFile.Saved += currentFile_Saved;

            // Seeds the flag so the ribbon can show it before Initialize runs; UpdateAvailable
            // stays false until the UpdateRequired event fires.
            UpdateRquired = versionCheck.RequiresUpdate;
        }

        /// <summary>
        /// CheckForUpdate is awaited before Initialized is set, so the refresh sees both together;
        /// if it throws, Initialized stays false and no refresh is raised.
        /// </summary>
        public async Task Initialize()
        {
            ErrorHelper.LogMessage("FenvirexRibbonViewModel.Initialize");

            await versionCheck.CheckForUpdate();

            Initialized = true;

            OnRefreshState();
        }

        void versionCheck_UpdateRequired()
        {
            // Both flags are copied from versionCheck, so the event carries no data of its own.
            UpdateAvailable = versionCheck.UpdateAvailable;
            UpdateRquired = versionCheck.RequiresUpdate;

            OnRefreshState();
        }

        void currentFile_Saved(object sender, EventArgs e)
        {
            OnRefreshState();
        }

        void api_AuthChanged(object sender, EventArgs eventArgs)
        {
            OnRefreshState();
        }

        /// <summary>
        /// Host callback after a save; it uploads only when Closing is false and the file is
        /// linked.
        /// </summary>
        public void FileSaved()
        {
            ErrorHelper.LogMessage("FenvirexRibbonViewModel.FileSaved");

            if (!Closing)
            {
                SaveCurrentFile();
            }
        }
        
        /// <summary>
        /// Runs only for documents opened from Fenvirex. The saving flag stops re-entry:
        /// currentFile.Save() can trigger save callbacks such as CurrentFileAfterSave, and without
        /// the flag they would upload the same file a second time.
        /// </summary>
        void SaveCurrentFile()
        {
            ErrorHelper.LogMessage("FenvirexRibbonViewModel.SaveCurrentFile");

            if (OpenFromFenvirex && !saving)
            {
                // SaveToAs catches its own exceptions, so an exception here comes from
                // currentFile.Save(); the flag is cleared on that path too.
                saving = true;
                try
                {
                    currentFile.Save();
                    SaveToAs();
                }
                finally
                {
                    saving = false;
                }
            }
        }

        /// <summary>
        /// Unlike SaveCurrentFile it does not call currentFile.Save(); it only uploads what the
        /// host already wrote. SaveToAs catches its own exceptions, so the flag is reset after it
        /// returns.
        /// </summary>
        public void CurrentFileAfterSave()
        {
            if (OpenFromFenvirex && !saving)
            {
                saving = true;

                SaveToAs();

                saving = false;
            }
        }

        void SaveToAs()
        {
            ErrorHelper.LogMessage("FenvirexRibbonViewModel.SaveToAs");

            try
            {
                // No target uri is passed here, whereas SaveNewToAs and the open path pass one.
                var dialog = new FileOpDialog(this, FileOpType.Save, currentFile, null);

                dialog.ShowDialog();
                // Runs after the dialog closes, so the next ShowDetails fetches the document again
                // and shows its new modified time.
                InvalidateFileCache();
            }
            catch (Exception ex)
            {
                ErrorHelper.LogException(ex, "Error saving file to fenvirex");
            }
        }

        /// <summary>
        /// The file is first written locally with SaveAs to a path built from the uri, then the
        /// dialog uploads it. saving is set first, so save callbacks raised by SaveAs skip SaveToAs
        /// and no second upload starts. Exceptions are logged and the flag is cleared after the
        /// catch.
        /// </summary>
        void SaveNewToAs(ISaveFileType saveFileType, Uri uri)
        {
            ErrorHelper.LogMessage("FenvirexRibbonViewModel.SaveNewToAs");

            saving = true;

            try
            {
                var path = SharepointHelper.BuildPath(uri);

                currentFile.SaveAs(path, saveFileType);

                var dialog = new FileOpDialog(this, FileOpType.SaveNew, currentFile, uri);

                dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorHelper.LogException(ex, "Error saving file to fenvirex");
            }

            saving = false;
        }

        void InvalidateFileCache()
        {
            // Same condition ShowDetails uses before caching, so only entries that can exist are
            // searched.
            if (string.Equals(currentFile.OrgKey, api.CurrentUser.OrgKey) && currentFile.DocumentId != null)
            {
                // Ids are matched by their string form against DocumentId.
                var doc = documentCache.FirstOrDefault(d => d.id.ToString() == currentFile.DocumentId);

                if (doc != null)
                {
                    documentCache.Remove(doc);
                }
            }
        }

        public void ShowInfo()
        {
            MessageBox.Show(api.UserAgent);
        }

        public void Update()
        {
            // Called on the VersionCheck type, not on the versionCheck field.
            VersionCheck.GetUpdate();
        }

        public void ShowAuthDialog()
        {
            ErrorHelper.LogMessage("FenvirexRibbonViewModel.ShowAuthDialog");

            if (!api.Authorized)
            {
                var vm = new AuthorizationViewModel(api);

                var view = new AuthorizationView(vm);

                ShowWindow(view);
            }
            else
            {
                // When already authorized, no dialog appears; the ribbon is only told to refresh.
                OnRefreshState();
            }
        }

        public void ShowOpenDialog()
        {
            ErrorHelper.LogMessage("FenvirexRibbonViewModel.ShowOpenDialog");
            
            var vm = new DocumentExplorerViewModel(api, fileTypes);

            vm.OpenFromFenvirex += vm_OpenFromFenvirex;

            var view = new DocumentExplorerView(vm);

            // ShowDialog blocks until the explorer closes, so the handler is attached only while
            // the explorer is open and is removed right after.
            ShowWindow(view);

            vm.OpenFromFenvirex -= vm_OpenFromFenvirex;
        }

        void vm_OpenFromFenvirex(string id, string url, string file, string fileName)
        {
            ErrorHelper.LogMessage("FenvirexRibbonViewModel.vm_OpenFromFenvirex");

            // The url from the explorer must be an absolute URI. A relative or malformed value
            // makes the Uri constructor throw.
            var uri = new Uri(url);

            // No current file is passed for an open; the dialog works from the uri alone.
            var dialog = new FileOpDialog(this, FileOpType.Open, null, uri);

            dialog.ShowDialog();
        }

        public void Save()
        {
            ErrorHelper.LogMessage("FenvirexRibbonViewModel.Save");

            // A linked file is updated in place; any other file goes to the explorer to pick a new
            // location.
            if (OpenFromFenvirex)
            {
                SaveCurrentFile();
            }
            else
            {
                ShowSaveDialog();
            }
        }

        public void SaveAs()
        {
            ShowSaveDialog();
        }

        void ShowSaveDialog()
        {
            ErrorHelper.LogMessage("FenvirexRibbonViewModel.ShowSaveDialog");

            // The file's action id is offered as the default only when its organization matches
            // the user's; for file org "A" and user org "B" the explorer starts with null.
            var defaultId = string.Equals(currentFile.OrgKey, api.CurrentUser.OrgKey) ? currentFile.ActionId : null;
            var vm = new DocumentExplorerViewModel(api, currentFile, fileTypes, defaultId, null);

            vm.SaveToFenvirex += vm_SaveToFenvirex;

            var view = new DocumentExplorerView(vm);

            ShowWindow(view);

            // Detached after the modal window closes, as in ShowOpenDialog.
            vm.SaveToFenvirex -= vm_SaveToFenvirex;
        }

        void vm_SaveToFenvirex(string url, ISaveFileType saveFileType, IFile file)
        {
            ErrorHelper.LogMessage("FenvirexRibbonViewModel.vm_SaveToFenvirex");

            // The explorer's url must be absolute here too, or the Uri constructor throws before
            // any save starts.
            var targetUrl = new Uri(url);
            
            SaveNewToAs(saveFileType, targetUrl);
        }

        public void ShowSettings()
        {
            ErrorHelper.LogMessage("FenvirexRibbonViewModel.ShowOptions");

            var settingsViewModel = new OptionsViewModel(api, logger, fileTypes);
            var view = new OptionsView(settingsViewModel);

            ShowWindow(view);
        }

        /// <summary>
        /// Exceptions from showing a window are logged and swallowed, so a failing dialog does not
        /// break the ribbon callback.
        /// </summary>
        void ShowWindow(Window window)
        {
            try
            {
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorHelper.LogException(ex, "Error showing window");
            }
        }

        /// <summary>
        /// Templates show only their template id and documents add action, folder and modified
        /// time; any other file type shows just the organization line.
        /// </summary>
        public async Task ShowDetails()
        {
            ErrorHelper.LogMessage("FenvirexRibbonViewModel.ShowDetails");
            var message = "Organization: " + currentFile.OrgKey + Environment.NewLine;

            if (currentFile.Type == AsFileType.Template)
            {
                message += "Template: " + currentFile.TemplateId;
            }
            else if (currentFile.Type == AsFileType.Document)
            {
                message += "Document: " + currentFile.DocumentId + Environment.NewLine;

                dynamic doc = null;

                // The record is looked up only for the user's own organization and a known id;
                // otherwise only ids are shown.
                if (string.Equals(currentFile.OrgKey, api.CurrentUser.OrgKey) && currentFile.DocumentId != null)
                {
                    doc = documentCache.FirstOrDefault(d => d.id.Equals(currentFile.DocumentId));

                    if (doc == null)
                    {
                        var response = await api.Resources.Documents.GetDocumentByIdAsync(currentFile.DocumentId);

                        // Single throws if the response holds more than one resource.
                        if (response.Success && response.Resources.Any())
                        {
                            doc = response.Resources.Single();

                            if (doc != null)
                            {
                                documentCache.Add(doc);
                            }
                        }
                    }
                }

                // The label comes from the API's ActionAlias, not a fixed word.
                message += api.ActionAlias + ": " + currentFile.ActionId;

                if (doc != null)
                {
                    var action = doc.action;

                    if (action != null)
                    {
                        message += " - " + action.name;
                    }

                    message += Environment.NewLine;

                    // A document with no folder is shown under Constants.RootFolderName.
                    message += "Folder: " + (doc.folder == null ? Constants.RootFolderName : doc.folder.name) + Environment.NewLine;
                
                    message += "Modified: " + DateHelper.FormatDateTime(doc.modifiedTimestamp);
                }
            }

            MessageBox.Show(message);
        }

        public event OpenFileEventHandler OpenFile;

        public void OnOpenFile(string path)
        {
            // Copying the handler first means an unsubscribe between the null check and the call
            // cannot leave a null delegate to invoke.
            var handler = OpenFile;
            if (handler != null)
            {
                handler(path);
            }
        }

        public event RefreshStateEventHandler RefreshState;

        public bool Authorized
        {
            get
            {
                // Also false when no API client was given.
                return api != null && api.Authorized;
            }
        }

        /// <summary>
        /// Decides whether Save updates the linked Fenvirex document in place or asks for a new
        /// location.
        /// </summary>
        public bool OpenFromFenvirex { get { return currentFile.IsAsFile; } }

        private void OnRefreshState()
        {
            // Same copy-then-check pattern as OnOpenFile.
            var handler = RefreshState;

            if (handler != null)
            {
                handler();
            }
        }
    }
}
