/*
 * Coordinates the action panel for a selected Outlook mail. It owns four child view models
 * (participants, upload, detail, task list), tracks which one is shown, and fills them first from
 * the mail's stored properties and then from the server. SetInitialDetails is the entry point: it
 * clears the children, copies the mail-stored details at once, then starts a debounced fetch by
 * action id whose result overwrites names, type, step and participants. Events from the detail and
 * task-list view models are raised again as this class's own ActionUnlinked and OpenTaskForm, so
 * the owner subscribes in one place.
 */
using Fenvirex.Api;
using Fenvirex.Api.Models;
using Fenvirex.Office.Outlook2013.UI.Action;
using Fenvirex.Office.Outlook2013.UI.Action.Document;
using Fenvirex.Office.Outlook2013.UI.Action.Participant;
using Fenvirex.Office.Outlook2013.UI.Action.Task;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Windows.Threading;

namespace Fenvirex.Office.Outlook2013.UI.Action
{
    public class ActionViewModel : ViewModelBase
    {
        public delegate void ActionUnlinkedEventHandler();
        public event ActionUnlinkedEventHandler ActionUnlinked;

        public delegate void OpenTaskFormEventHandler(TaskDetailViewModel vm);
        public event OpenTaskFormEventHandler OpenTaskForm;

        /// <summary>
        /// The Show methods set all four flags together, so after any of them exactly one flag is
        /// true.
        /// </summary>
        private bool homeSelected;
        private bool partiesSelected;
        private bool uploadSelected;
        private bool taskSelected;

        private string actionId;
        private string actionName;
        /// <summary>
        /// A 0.5 second debounce: each GetActionDetails call restarts it, and only its tick
        /// performs the server fetch.
        /// </summary>
        private readonly DispatcherTimer detailsTimer;
        /// <summary>
        /// True only while GetActionDetails restarts the timer. A tick that sees it set returns
        /// without fetching.
        /// </summary>
        private bool detailsReset;

        private readonly FenvirexApiClient api;
        private MailItem mail;
        /// <summary>
        /// The id passed to SetInitialDetails and used for the fetch. It is kept apart from
        /// ActionId, which is shown to the user and read first from the mail, then from the server.
        /// </summary>
        private string currentActionId;

        private ActionParticipantViewModel participantViewModel;
        private UploadDocumentViewModel uploadViewModel;
        private ActionDetailViewModel actionDetailViewModel;
        private TaskListViewModel taskListViewModel;

        private ViewModelBase activeSubViewModel;

        public bool HomeSelected
        {
            get
            {
                return homeSelected;
            }
            set
            {
                if (value != homeSelected)
                {
                    homeSelected = value;
                    OnPropertyChanged("HomeSelected");
                }
            }
        }

        public bool PartiesSelected
        {
            get
            {
                return partiesSelected;
            }
            set
            {
                if (value != partiesSelected)
                {
                    partiesSelected = value;
                    OnPropertyChanged("PartiesSelected");
                }
            }
        }

        public bool UploadSelected
        {
            get
            {
                return uploadSelected;
            }
            set
            {
                if (value != uploadSelected)
                {
                    uploadSelected = value;
                    OnPropertyChanged("UploadSelected");
                }
            }
        }

        public bool TaskSelected
        {
            get
            {
                return taskSelected;
            }
            set
            {
                if (value != taskSelected)
                {
                    taskSelected = value;
                    OnPropertyChanged("TaskSelected");
                }
            }
        }

        public string ActionId
        {
            get
            {
                return actionId;
            }
            set
            {
                if (value != actionId)
                {
                    actionId = value;
                    OnPropertyChanged("ActionId");
                }
            }
        }

        public string ActionName
        {
            get
            {
                return actionName;
            }
            set
            {
                if (value != actionName)
                {
                    actionName = value;
                    OnPropertyChanged("ActionName");
                }
            }
        }
        /// <summary>
        /// Read-only and constant, so it never raises a change notification.
        /// </summary>
        public string AddinVersion
        {
            get
            {
                return Fenvirex.Api.Constants.VersionText;
            }
        }

        /// <summary>
        /// The last fetched action. It is null after a failed fetch.
        /// </summary>
        private Fenvirex.Api.Models.Action action {get;set;}
        public ViewModelBase ActiveSubViewModel
        {
            get
            {
                return activeSubViewModel;
            }
            set
            {
                if (activeSubViewModel != value)
                {
                    activeSubViewModel = value;
                    OnPropertyChanged("ActiveSubViewModel");
                }
            }
        }

        /// <summary>
        /// The timer is built before ShowHome, and the child events are subscribed once here.
        /// ShowHome makes the detail panel the initial view with HomeSelected true.
        /// </summary>
        public ActionViewModel(FenvirexApiClient api, ActionParticipantViewModel participantViewModel, UploadDocumentViewModel uploadViewModel, ActionDetailViewModel actionDetailViewModel, TaskListViewModel taskListViewModel)
        {
            this.api = api;

            detailsTimer = new DispatcherTimer();
            detailsTimer.Tick += new EventHandler(DelayedGetActionDetails);
            detailsTimer.Interval = TimeSpan.FromSeconds(0.5);

            this.participantViewModel = participantViewModel;
            this.uploadViewModel = uploadViewModel;
            this.actionDetailViewModel = actionDetailViewModel;
            this.taskListViewModel = taskListViewModel;

            actionDetailViewModel.ActionUnlinked += new ActionDetailViewModel.ActionUnlinkedEventHandler(TriggerActionUnlinked);
            taskListViewModel.OpenTaskForm += new TaskListViewModel.OpenTaskFormEventHandler(this.OnOpenTaskForm);

            ShowHome();
        }

        private void TriggerActionUnlinked()
        {
            OnActionUnlinked();
        }

        /// <summary>
        /// The order matters: clear, fill from the mail, then fetch, so the panel shows stored
        /// values while the request waits. Two calls within 0.5 s result in one fetch, for the
        /// second id.
        /// </summary>
        public void SetInitialDetails(MailItem mail, string id)
        {
            this.mail = mail;
            currentActionId = id;

            ClearDetails();
            SetActionDetailsFromMail();
            GetActionDetails();
        }

        private void ClearDetails()
        {
            participantViewModel.ClearDetails();
            actionDetailViewModel.ClearDetails();
        }

        private void SetActionDetailsFromMail()
        {
            // The mail-stored ActionId is what the task list receives. The task list is not
            // updated later with the server id.
            ActionId = MailHelper.GetMailProperty("ActionId", mail);
            ActionName = MailHelper.GetMailProperty("ActionName", mail);

            uploadViewModel.SetDetails(mail);
            actionDetailViewModel.SetDetails(mail);
            taskListViewModel.SetAction(ActionId);
        }

        private void GetActionDetails()
        {
            detailsReset = true;
            // Stopping and restarting resets the interval, so rapid selection changes collapse
            // into one fetch 0.5 s after the last call.
            detailsTimer.Stop();
            detailsTimer.Start();
            detailsReset = false;
        }

        /// <summary>
        /// The timer is stopped so it fires once per restart. The mail is captured before the await
        /// and compared afterwards, because another SetInitialDetails call may have replaced it
        /// meanwhile.
        /// </summary>
        private async void DelayedGetActionDetails(object sender, EventArgs e)
        {
            if (detailsReset) return;
            detailsTimer.Stop();
            var requestedMail = mail;
            try
            {
                action = await api.GetActionByIdAsync(currentActionId);
            }
            catch (System.Exception ex)
            {
                // A failed fetch is traced and keeps the mail-stored details.
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
                // Clearing the result skips the update block below, but input is still enabled.
                action = null;
            }
            // A reply for a mail that is no longer shown is dropped; the newer fetch fills the
            // details.
            if (requestedMail != mail) return;
            // When the fetch failed, the values read from the mail stay in place.
            if (action != null)
            {
                ActionId = action.action_id;
                ActionName = action.action_name;

                // Server values replace those copied from the mail in SetActionDetailsFromMail.
                actionDetailViewModel.ActionTypeName = action.action_type.action_type_name;
                actionDetailViewModel.CurrentStepName = action.current_step.step_name;
                participantViewModel.SetDetails(action.participants, mail);
            }
            // Input is enabled whether or not the fetch succeeded, but not when the reply belonged
            // to a replaced mail; the newer fetch enables it then.
            actionDetailViewModel.InputEnabled = true;
        }

        public void ShowParticipants()
        {
            ActiveSubViewModel = participantViewModel;
            HomeSelected = false;
            PartiesSelected = true;
            UploadSelected = false;
            TaskSelected = false;
        }

        public void ShowUpload()
        {
            // Upload status is refreshed before the panel is shown, so it reflects uploads made
            // since SetDetails.
            uploadViewModel.CheckEmailUploaded();
            ActiveSubViewModel = uploadViewModel;
            HomeSelected = false;
            PartiesSelected = false;
            UploadSelected = true;
            TaskSelected = false;
        }

        public void ShowHome()
        {
            ActiveSubViewModel = actionDetailViewModel;
            HomeSelected = true;
            PartiesSelected = false;
            UploadSelected = false;
            TaskSelected = false;
        }

        public void ShowTasks()
        {
            ActiveSubViewModel = taskListViewModel;
            HomeSelected = false;
            PartiesSelected = false;
            UploadSelected = false;
            TaskSelected = true;
        }

        private void OnActionUnlinked()
        {
            if (ActionUnlinked != null)
            {
                ActionUnlinked();
            }
        }

        /// <summary>
        /// Passes on the task-list request unchanged, or drops it if nothing is subscribed.
        /// </summary>
        private void OnOpenTaskForm(TaskDetailViewModel vm)
        {
            if (OpenTaskForm != null)
            {
                OpenTaskForm(vm);
            }
        }

        /// <summary>
        /// Delegates directly to the API client; no view state is changed here.
        /// </summary>
        public void ResetAuth() {
            api.ResetAuth();
        }
    }
}
