/*
 * Chooses which child view model the mail panel shows and keeps that choice current. The three
 * child view models arrive ready-made. SetActiveViewModel picks the authentication one when the
 * API client is not authorized. Otherwise it picks the action one when the mail carries an
 * ActionId property, and the associate one when it does not. The choice is rerun when the mail is
 * set, when credentials change, when an action is associated and when one is unlinked. Task-form
 * requests from the action view model are passed on through this class's own OpenTaskForm event.
 * The update-message methods read and write the Configuration this class was given.
 */
using System;
using System.Diagnostics;
using Fenvirex.Api;
using Fenvirex.Office.Outlook2013.UI.Action;
using Fenvirex.Office.Outlook2013.UI.Action.Document;
using Fenvirex.Office.Outlook2013.UI.Action.Participant;
using Fenvirex.Office.Outlook2013.UI.Action.Task;
using Fenvirex.Office.Outlook2013.UI.Associate;
using Fenvirex.Office.Outlook2013.UI.Authentication;
using DevDefined.OAuth.Framework;
using Microsoft.Office.Interop.Outlook;

namespace Fenvirex.Office.Outlook2013.UI.Layout
{
    public class LayoutViewModel : ViewModelBase
    {
        private readonly ActionViewModel actionViewModel;
        private readonly AssociateActionViewModel associateActionViewModel;
        private readonly AuthenticationViewModel authViewModel;
        private ViewModelBase activeViewModel;
        private Configuration config;
        private readonly FenvirexApiClient api;
        private MailItem mail;

        /// <summary>
        /// The view binds to this property. PropertyChanged is raised only when the reference
        /// actually changes, so assigning the child that is already active causes no notification.
        /// </summary>
        public ViewModelBase ActiveViewModel
        {
            get { return activeViewModel; }
            set
            {
                if (activeViewModel != value)
                {
                    activeViewModel = value;
                    OnPropertyChanged("ActiveViewModel");
                }
            }
        }

        public LayoutViewModel(FenvirexApiClient api, Configuration config, ActionViewModel actionViewModel, AuthenticationViewModel authViewModel, AssociateActionViewModel associateActionViewModel)
        {
            this.api = api;

            this.config = config;
            this.authViewModel = authViewModel;
            this.associateActionViewModel = associateActionViewModel;
            this.actionViewModel = actionViewModel;

            // The API client is shared with other layouts and outlives this one, which is why
            // Cleanup removes this handler. The other three subscriptions target child view models
            // that BuildLayout creates for this layout alone.
            api.CredentialsChanged += CredentialsChanged;
            associateActionViewModel.ActionAssociated += ActionChanged;
            actionViewModel.ActionUnlinked += ActionUnlinked;
            actionViewModel.OpenTaskForm += OnOpenTaskForm;
        }

        public void SetMailObject(MailItem mail)
        {
            Trace.WriteLine("Set active view model mail set");
            this.mail = mail;
            SetActiveViewModel();
        }

        private void ActionUnlinked()
        {
            Trace.WriteLine("Set active view model unlinked");
            SetActiveViewModel();
        }

        private void ActionChanged()
        {
            Trace.WriteLine("Set active view model action changed");
            SetActiveViewModel();
        }

        private void CredentialsChanged(TokenBase token)
        {
            Trace.WriteLine("Set active view model credentials changed");
            SetActiveViewModel();
        }

        /// <summary>
        /// Stops reacting to credential changes once the panel is closed, since the API client is
        /// shared by every layout.
        /// </summary>
        public void Cleanup()
        {
            api.CredentialsChanged -= CredentialsChanged;
        }

        /// <summary>
        /// Authorization is checked first, so a signed-out user sees the sign-in view even on a
        /// mail already linked to an action.
        /// </summary>
        private void SetActiveViewModel()
        {
            if (api.Authorized)
            {
                // A null result means the mail is not linked to an action yet, so the associate
                // view is offered instead.
                var actionId = MailHelper.GetMailProperty("ActionId", mail);
                if (actionId != null)
                {
                    // The details are filled in before the child becomes active, so the view
                    // switches to an already populated view model.
                    actionViewModel.SetInitialDetails(mail, actionId);
                    ActiveViewModel = actionViewModel;
                }
                else
                {
                    associateActionViewModel.SetDetails(mail);
                    ActiveViewModel = associateActionViewModel;
                }
            }
            else
            {
                ActiveViewModel = authViewModel;
            }
        }

        /// <summary>
        /// Any exception from starting the process is traced and swallowed, so it never reaches the
        /// caller.
        /// </summary>
        public void OpenDownloadUrl()
        {
            try
            {
                Process.Start("https://downloads.example/frontend/support/outlook/download");
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        public void HideUpdateMessage()
        {
            // Because the factory passes the same Configuration to every layout, clearing the flag
            // hides the message in all of them.
            config.ShowUpdate = false;
        }

        public bool ShowUpdateMessage()
        {
            return config.ShowUpdate;
        }

        public delegate void OpenTaskFormEventHandler(TaskDetailViewModel vm);
        public event OpenTaskFormEventHandler OpenTaskForm;

        private void OnOpenTaskForm(TaskDetailViewModel vm)
        {
            // The delegate is copied to a local, so a handler removed between the null check and
            // the call cannot cause a NullReferenceException.
            var handler = OpenTaskForm;
            if (handler != null) handler(vm);
        }
    }
}
