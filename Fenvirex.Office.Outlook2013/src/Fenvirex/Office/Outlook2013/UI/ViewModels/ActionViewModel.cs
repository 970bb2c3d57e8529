/*
 * Backs an action panel. SetInitialDetails clears the old state, passes the action id to the five
 * sub view models and starts a debounced fetch. When the timer ticks, that fetch loads the action
 * by id and, if the id has not changed meanwhile, sets its name and turns input on. The Show
 * methods open or close one sub view at a time through ActiveSubViewModel and a matching selection
 * flag. Task-form requests from the task list are passed on through OpenTaskForm until Cleanup
 * detaches the handlers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.UI.ViewModels;

namespace Fenvirex.Office.Outlook2013.UI.ViewModels
{
    public class ActionViewModel : ViewModelBase
    {

        private string actionId;

        public string ActionId
        {
            get { return actionId; }
            set
            {
                if (value == actionId) return;
                actionId = value;
                OnPropertyChanged("ActionId");
            }
        }

        private string actionName;

        public string ActionName
        {
            get { return actionName; }
            set
            {
                if (value == actionName) return;
                actionName = value;
                OnPropertyChanged("ActionName");
            }
        }

        private bool emailUploaded;

        public bool EmailUploaded
        {
            get { return emailUploaded; }
            set
            {
                if (value == emailUploaded) return;
                emailUploaded = value;
                OnPropertyChanged("EmailUploaded");
            }
        }

        private bool inputEnabled;

        public bool InputEnabled
        {
            get { return inputEnabled; }
            set
            {
                if (value == inputEnabled) return;
                inputEnabled = value;
                OnPropertyChanged("InputEnabled");
            }
        }

        private bool subViewOpen;

        public bool SubViewOpen
        {
            // The reported value comes from ActiveSubViewModel, not from the stored field, and
            // that property's setter raises this property's change notification.
            get { return ActiveSubViewModel != null; }
            set
            {
                if (value == subViewOpen) return;
                subViewOpen = value;
                OnPropertyChanged("SubViewOpen");
            }
        }

        private bool partiesSelected;

        public bool PartiesSelected
        {
            get { return partiesSelected; }
            set
            {
                if (value == partiesSelected) return;
                partiesSelected = value;
                OnPropertyChanged("PartiesSelected");
            }
        }

        private bool attachmentsSelected;

        public bool AttachmentsSelected
        {
            get { return attachmentsSelected; }
            set
            {
                if (value == attachmentsSelected) return;
                attachmentsSelected = value;
                OnPropertyChanged("AttachmentsSelected");
            }
        }

        private bool taskSelected;

        public bool TaskSelected
        {
            get { return taskSelected; }
            set
            {
                if (value == taskSelected) return;
                taskSelected = value;
                OnPropertyChanged("TaskSelected");
            }
        }

        private bool fileNoteSelected;

        public bool FileNoteSelected
        {
            get { return fileNoteSelected; }
            set
            {
                if (value == fileNoteSelected) return;
                fileNoteSelected = value;
                OnPropertyChanged("FileNoteSelected");
            }
        }

        private bool timeRecordSelected;

        public bool TimeRecordSelected
        {
            get { return timeRecordSelected; }
            set
            {
                if (value == timeRecordSelected) return;
                timeRecordSelected = value;
                OnPropertyChanged("TimeRecordSelected");
            }
        }

        private string subViewTitle;

        public string SubViewTitle
        {
            get { return subViewTitle; }
            set
            {
                if (value == subViewTitle) return;
                subViewTitle = value;
                OnPropertyChanged("SubViewTitle");
            }
        }

        private ViewModelBase activeSubViewModel;

        public ViewModelBase ActiveSubViewModel
        {
            get { return activeSubViewModel; }
            set
            {
                // The static Equals accepts null on either side, so clearing an already empty sub
                // view returns here without raising notifications.
                if (Equals(value, activeSubViewModel)) return;
                activeSubViewModel = value;
                OnPropertyChanged("ActiveSubViewModel");
                // SubViewOpen is computed from this property, so bindings to it only update when
                // it is notified here.
                OnPropertyChanged("SubViewOpen");
            }
        }

        public readonly DocumentsViewModel AttachmentViewModel;
        /// <summary>
        /// A plain field set by SetInitialDetails; unlike the properties above, changing it raises
        /// no notification.
        /// </summary>
        public string EmailAssociationId;

        private readonly ParticipantListViewModel participantListViewModel;
        private readonly TaskListViewModel taskListViewModel;
        private readonly FileNoteListViewModel fileNoteListViewModel;
        private readonly RecordsViewModel timeRecordsViewModel;
        private bool detailsReset;
        /// <summary>
        /// Restarted by every GetActionDetails call; its Tick starts the actual fetch.
        /// </summary>
        private DispatcherTimer detailsTimer;


        public delegate void OpenTaskFormEventHandler(TaskDetailViewModel vm);
        /// <summary>
        /// Passes on the task list's OpenTaskForm requests to whoever subscribes here.
        /// </summary>
        public event OpenTaskFormEventHandler OpenTaskForm;

        private readonly FenvirexApi api;

        /// <summary>
        /// The subscription to taskListViewModel.OpenTaskForm keeps this instance reachable from
        /// the task list until Cleanup removes it.
        /// </summary>
        public ActionViewModel(FenvirexApi api, ParticipantListViewModel participantListViewModel, DocumentsViewModel attachmentViewModel, TaskListViewModel taskListViewModel, FileNoteListViewModel fileNoteListViewModel, RecordsViewModel timeRecordsViewModel)
        {
            this.api = api;
            detailsTimer = new DispatcherTimer();
            detailsTimer.Tick += DelayedGetActionDetails;
            // A fetch begins only after 0.5 s pass with no further SetInitialDetails call: two
            // calls 0.3 s apart give one fetch, for the second action.
            detailsTimer.Interval = TimeSpan.FromSeconds(0.5);
            this.participantListViewModel = participantListViewModel;
            AttachmentViewModel = attachmentViewModel;
            this.taskListViewModel = taskListViewModel;
            taskListViewModel.OpenTaskForm += OnOpenTaskForm;
            this.fileNoteListViewModel = fileNoteListViewModel;
            this.timeRecordsViewModel = timeRecordsViewModel;
        }

        /// <summary>
        /// composing is stored as EmailUploaded and also passed to the attachments view model.
        /// </summary>
        public void SetInitialDetails(string actionId, string emailAssociationId, string emailId, string actionName, bool composing)
        {
            // Input stays off until GetActionDetailsAsync gets back exactly one action for the
            // current id.
            InputEnabled = false;
            ClearDetails();
            ActionId = actionId;
            EmailAssociationId = emailAssociationId;
            ActionName = actionName;
            EmailUploaded = composing;
            // The sub views receive the new id before any of them load, so a later Show call loads
            // data for this action.
            AttachmentViewModel.SetDetails(actionId, emailId, composing);
            taskListViewModel.SetAction(ActionId);
            fileNoteListViewModel.SetAction(ActionId);
            timeRecordsViewModel.SetAction(ActionId);
            participantListViewModel.SetDetails(ActionId);

            // Only schedules the fetch; the name set above is shown until the server's name
            // arrives.
            GetActionDetails();
        }

        private void ClearDetails()
        {
            // reset what's being shown for the action.
            participantListViewModel.ClearDetails();
        }

        /// <summary>
        /// For the participant list, Reset clears its loaded flag, so its next LoadRecords call
        /// fetches again.
        /// </summary>
        public void ResetSubviews()
        {
            AttachmentViewModel.Reset();
            taskListViewModel.Reset();
            fileNoteListViewModel.Reset();
            timeRecordsViewModel.Reset();
            participantListViewModel.Reset();
        }

        private void GetActionDetails()
        {
            // only get the details once selections have stayed the same for a bit.
            detailsReset = true;
            // Stopping and then starting restarts the countdown from zero instead of keeping the
            // remaining time.
            detailsTimer.Stop();
            detailsTimer.Start();
            detailsReset = false;
        }

        /// <summary>
        /// Async void is needed to match the Tick handler signature.
        /// </summary>
        private async void DelayedGetActionDetails(object sender, EventArgs e)
        {
            await GetActionDetailsAsync();
        }

        private async Task GetActionDetailsAsync()
        {
            if (detailsReset) return;

            // Stopping here makes the timer fire once per restart rather than every 0.5 s.
            detailsTimer.Stop();

            // Captured before the await so the reply can be checked against the action shown when
            // it returns.
            var actionId = ActionId;
            var apiResponse = await api.Resources.Actions.Get(new[] { actionId });
            // A reply for an action no longer shown is dropped; the newer fetch sets the name and
            // input.
            if (actionId != ActionId) return;

            // A failed call, or one returning zero or several resources, leaves the name as it was
            // and input disabled.
            if (apiResponse.Success && apiResponse.Resources.Count == 1)
            {
                var action = apiResponse.Resources.Single();
                ActionName = action.name;

                InputEnabled = true;
            }
        }

        /// <summary>
        /// Setting null first gets past the Equals check in the setter, so bindings see two changes
        /// and rebuild the same sub view.
        /// </summary>
        public void RefreshSubView()
        {
            var activeViewModel = ActiveSubViewModel;
            ActiveSubViewModel = null;
            ActiveSubViewModel = activeViewModel;
        }

        /// <summary>
        /// Toggles the sub view: if PartiesSelected was false, the participant list becomes active
        /// and the flag ends true; calling again clears both.
        /// </summary>
        public async Task ShowParticipants()
        {
            SubViewTitle = "Parties";
            var selected = PartiesSelected;
            ActiveSubViewModel = selected ? null : participantListViewModel;
            // This clears every flag, the current one too, so the flag set next is the only one
            // left true.
            DeselectSubViews();
            PartiesSelected = !selected;
            // Runs whether the view was opened or closed; the participant list fetches only on its
            // first call since its last Reset.
            await participantListViewModel.LoadRecords();
        }

        public async Task ShowAttachments()
        {
            SubViewTitle = "Attachments";
            var selected = AttachmentsSelected;
            ActiveSubViewModel = selected ? null : AttachmentViewModel;
            DeselectSubViews();
            AttachmentsSelected = !selected;
            await AttachmentViewModel.LoadAttachments();
        }

        public async Task ShowTasks()
        {
            SubViewTitle = "Tasks";
            var selected = TaskSelected;
            ActiveSubViewModel = selected ? null : taskListViewModel;
            DeselectSubViews();
            TaskSelected = !selected;
            await taskListViewModel.LoadTasks();
        }

        public async Task ShowFileNotes()
        {
            SubViewTitle = "File Notes";
            var selected = FileNoteSelected;
            ActiveSubViewModel = selected ? null : fileNoteListViewModel;
            DeselectSubViews();
            FileNoteSelected = !selected;
            await fileNoteListViewModel.LoadFileNotes();
        }

        public async Task ShowTimeRecords()
        {
            SubViewTitle = "Time Records";
            var selected = TimeRecordSelected;
            ActiveSubViewModel = selected ? null : timeRecordsViewModel;
            DeselectSubViews();
            TimeRecordSelected = !selected;
            await timeRecordsViewModel.LoadRecords();
        }

        /// <summary>
        /// Clears the flags before the active view, the same order the Show methods use.
        /// </summary>
        public void CloseSubView()
        {
            DeselectSubViews();
            ActiveSubViewModel = null;
        }

        private void DeselectSubViews()
        {
            PartiesSelected = false;
            AttachmentsSelected = false;
            TaskSelected = false;
            FileNoteSelected = false;
            TimeRecordSelected = false;
        }

        private void OnOpenTaskForm(TaskDetailViewModel vm)
        {
            // The delegate is copied to a local so a handler removed between the null check and
            // the call cannot cause a null invocation.
            var handler = OpenTaskForm;
            handler?.Invoke(vm);
        }

        /// <summary>
        /// After this, the timer is null, so SetInitialDetails must not be called again on this
        /// instance.
        /// </summary>
        public void Cleanup()
        {
            taskListViewModel.OpenTaskForm -= OnOpenTaskForm;
            detailsTimer.Tick -= DelayedGetActionDetails;
            detailsTimer = null;
        }

    }
}
