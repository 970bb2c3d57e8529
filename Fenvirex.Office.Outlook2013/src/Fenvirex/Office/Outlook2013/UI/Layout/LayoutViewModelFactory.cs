/*
 * Creates one shared API client and configuration, then assembles a fresh set of view models for
 * each mail panel. The constructor loads the saved OAuth access token and builds the client with
 * an identifier made of the product name and the assembly version. It persists any new token
 * through CredentialsChanged. It then starts two unawaited requests: one stores the action alias
 * in the configuration, and the other sets the update flag by comparing the running assembly's
 * version with the server's. BuildLayout gives every layout the same client and configuration but
 * new child view models.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Fenvirex.Api;
using Fenvirex.Office.Common;
using Fenvirex.Office.Outlook2013.UI.Action;
using Fenvirex.Office.Outlook2013.UI.Action.Document;
using Fenvirex.Office.Outlook2013.UI.Action.Participant;
using Fenvirex.Office.Outlook2013.UI.Action.Task;
using Fenvirex.Office.Outlook2013.UI.Associate;
using Fenvirex.Office.Outlook2013.UI.Authentication;
using DevDefined.OAuth.Framework;

namespace Fenvirex.Office.Outlook2013.UI.Layout
{
    public class LayoutViewModelFactory
    {
        private readonly FenvirexApiClient api;
        private readonly Configuration config;

        public FenvirexApiClient Api { get { return api; } }

        public LayoutViewModelFactory()
        {
            config = new Configuration();

            // Wire up the token retrieved from the OAuth config. 
            var oAuthConfig = new OAuthConfig();
            TokenBase token = oAuthConfig.AccessToken;
            FenvirexApiClientFactory factory = new FenvirexApiClientFactory();
            api = factory.BuildApiClient("Fenvirex.Office.Outlook2013/" + Assembly.GetExecutingAssembly().GetName().Version.ToString(), token);
            // Because every layout shares this client, a token obtained through any of them is
            // saved here.
            api.CredentialsChanged += oAuthConfig.SaveAccessToken;
            // Both methods are async void and are not awaited, so the constructor returns before
            // either request finishes, and their results reach config later.
            SetActionAliasAsync();
            CheckVersionAsync();
        }

        public LayoutViewModel BuildLayout()
        {
            var authViewModel = new AuthenticationViewModel(api);
            var associateActionViewModel = new AssociateActionViewModel(api, config);
            var participantVM = new ActionParticipantViewModel();
            var uploadDocumentVM = new UploadDocumentViewModel(api, config);
            var actionDetailVM = new ActionDetailViewModel(api, config);
            var taskListVM = new TaskListViewModel(api);
            // The action view model is composed of the four sub-view models built just above, and
            // every call creates new instances of all of them.
            var actionVM = new ActionViewModel(api, participantVM, uploadDocumentVM, actionDetailVM, taskListVM);

            return new LayoutViewModel(api, config, actionVM, authViewModel, associateActionViewModel);
        }

        public void CleanLayout(LayoutViewModel layoutViewModel)
        {
            layoutViewModel.Cleanup();
        }

        public TaskDetailViewWindow BuildTaskDetailWindow(TaskDetailViewModel vm)
        {
            return new TaskDetailViewWindow(vm);
        }

        private async void SetActionAliasAsync()
        {
            // This method runs only once, from the constructor, so if there is no authorized token
            // at startup, the alias is not fetched.
            if(!api.Authorized)
                return;

            try
            {
                var alias = await api.GetActionAliasAsync();

                // A null or empty alias leaves config.ActionAlias unchanged.
                if (!string.IsNullOrEmpty(alias))
                {
                    config.ActionAlias = alias;
                }
            }
            catch (Exception ex)
            {
                // A failed request keeps the current alias instead of leaving this async void
                // method.
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        private async void CheckVersionAsync()
        {
            try
            {
                var version = await api.GetCurrentVersionAsync();

                if (version != null)
                {
                    var assembly = Assembly.GetExecutingAssembly();
                    var thisVersion = AssemblyName.GetAssemblyName(assembly.Location).Version;

                    var apiVersion = new Version(version);

                    if (thisVersion.CompareTo(apiVersion) < 0)
                    {
                        config.ShowUpdate = true;
                        return;
                    }
                }

                // This is reached when the server returns null or when the running version is
                // equal or newer.
                config.ShowUpdate = false;
            }
            catch (Exception ex)
            {
                // A failed request or a version that does not parse is traced instead of leaving
                // this async void method; ShowUpdate keeps its value.
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }
    }
}
