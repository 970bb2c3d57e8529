/*
 * Builds the add-in's view models and windows around one shared API client, configuration and
 * version check. The static BuildLayoutViewModelFactory creates the client and the version check
 * and hands them to the constructor. From then on, every Build method wires that same client into
 * whatever it creates. BuildLayout assembles the main pane: five section view models are created
 * first and passed into the action view model, which joins an associate-action view model in the
 * layout. Each window method returns a new view over a new view model on every call, so nothing is
 * reused between windows.
 */
using System.Collections.Generic;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Api.Resources;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.UI.ViewModels;
using Fenvirex.Office.Common.UI.ViewModels.ActionExplorer;
using Fenvirex.Office.Common.UI.Views;
using Fenvirex.Office.Outlook2013.Helpers;
using Fenvirex.Office.Outlook2013.UI.ViewModels;
using Fenvirex.Office.Outlook2013.UI.Views;

namespace Fenvirex.Office.Outlook2013.UI.Factories
{
    public class LayoutViewModelFactory
    {
        private readonly FenvirexApi api;
        public FenvirexApi Api
        {
            get
            {
                return api;
            }
        }
        private readonly Configuration config;
        public Configuration Config
        {
            get
            {
                return config;
            }
        }

        private readonly VersionCheck versionCheck;
        public VersionCheck VersionCheck
        {
            get
            {
                return versionCheck;
            }
        }


        /// <summary>
        /// The three values are stored once and exposed read-only; the instance holds no other
        /// state.
        /// </summary>
        public LayoutViewModelFactory(Configuration config, FenvirexApi api, VersionCheck versionCheck)
        {
            this.config = config;
            this.api = api;
            this.versionCheck = versionCheck;
        }

        public static LayoutViewModelFactory BuildLayoutViewModelFactory(Configuration config)
        {
            // The client is built from a fixed string as the first argument and null as the
            // second, and that one instance reaches every view model this factory creates.
            var api = new FenvirexApiFactory().BuildApiClient("Fenvirex.Office.Outlook2013/2.0.9.7", null);
            var versionCheck = new VersionCheck();
            return new LayoutViewModelFactory(config, api, versionCheck);            
        }

        public LayoutViewModel BuildLayout() {

            AssociateActionViewModel associateActionVm = new AssociateActionViewModel(api);

            ParticipantListViewModel participantListViewModel = new ParticipantListViewModel(api);
            DocumentsViewModel documentsVm = new DocumentsViewModel(api);
            TaskListViewModel taskListVm = new TaskListViewModel(api);
            FileNoteListViewModel fileNoteListViewModel = new FileNoteListViewModel(api);
            RecordsViewModel recordsVm = new RecordsViewModel(api);
            
            // ActionViewModel takes the five section view models at construction, so they must
            // exist before this line; the associate-action view model is separate and goes
            // straight to the layout.
            ActionViewModel actionVm = new ActionViewModel(api, participantListViewModel, documentsVm, taskListVm, fileNoteListViewModel, recordsVm);

            return new LayoutViewModel(api, actionVm, associateActionVm, versionCheck);
        }

        public TaskDetailViewWindow BuildTaskDetailWindow(TaskDetailViewModel vm)
        {
            return new TaskDetailViewWindow(vm);
        }

        public AuthorizationView BuildAuthorizationWindow()
        {
            return new AuthorizationView(new AuthorizationViewModel(api));
        }

        public SettingsView BuildSettingsWindow()
        {
            // Settings is the only window here whose view model gets the configuration as well as
            // the API client.
            return new SettingsView(new SettingsViewModel(api, config));
        }

        public AttachmentIntegrityCheckView BuildAttachmentCheckWindow()
        {
            return new AttachmentIntegrityCheckView(new AttachmentIntegrityCheckViewModel(api));
        }

        public BulkUploadView BuildBulkUploadWindow()
        {
            return new BulkUploadView(new BulkUploadViewModel(api));
        }

        /// <summary>
        /// A new action explorer view model is made on each call and passed, with the mail items as
        /// given, to the multi-associate view model.
        /// </summary>
        internal MultiAssociateActionView BuildAssignActionWindow(List<MailWrapper> mailitems)
        {
            var actionExplorerViewModel = new ActionExplorerViewModel(api);
            return new MultiAssociateActionView(new MultiAssociateActionViewModel(api, actionExplorerViewModel, mailitems));
        }
    }
}
