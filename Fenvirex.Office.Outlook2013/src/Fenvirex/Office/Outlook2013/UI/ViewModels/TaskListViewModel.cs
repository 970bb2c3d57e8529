/*
 * Holds the tasks of one action and opens the task form for new or existing tasks. SetAction must
 * come before NewTask or a load, since the action id filters the request and is given to new
 * tasks. LoadTasks fetches once until Reset, RefreshTasks always fetches again, and both replace
 * the whole Tasks collection. NewTask and EditTask prepare a TaskDetailViewModel with two labels
 * and raise OpenTaskForm, leaving it to a subscriber to show the form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.UI.ViewModels;

namespace Fenvirex.Office.Outlook2013.UI.ViewModels 
{
    public class TaskListViewModel : ViewModelBase
    {
        public delegate void OpenTaskFormEventHandler(TaskDetailViewModel vm);
        /// <summary>
        /// Raised with the prepared task view model; with no subscriber no form is opened.
        /// </summary>
        public event OpenTaskFormEventHandler OpenTaskForm;
        private ObservableCollection<TaskDetailViewModel> tasks;
        private bool loadingTasks;

        public ObservableCollection<TaskDetailViewModel> Tasks
        {
            get
            {
                return tasks;
            }
            set
            {
                if (value != tasks)
                {
                    tasks = value;
                    OnPropertyChanged("Tasks");
                }
            }
        }

        public bool LoadingTasks
        {
            get
            {
                return loadingTasks;
            }
            set
            {
                if (value != loadingTasks)
                {
                    loadingTasks = value;
                    OnPropertyChanged("LoadingTasks");
                }
            }
        }

        private readonly FenvirexApi api;
        private string actionId;
        /// <summary>
        /// Set when the first load starts and cleared only by Reset.
        /// </summary>
        private bool initialLoad;

        public TaskListViewModel(FenvirexApi api)
        {
            this.api = api;
        }

        public void SetAction(string actionId)
        {
            this.actionId = actionId;
        }

        public async Task NewTask()
        {
            // A new task has no task object and receives the action id directly; tasks built from
            // loaded data are not given it.
            var vm = new TaskDetailViewModel(this, null, api, actionId);
            await vm.SetDetails("Save Task", "Add Task");
            OnOpenTaskForm(vm);
        }

        public async Task EditTask(TaskDetailViewModel vm)
        {
            // An existing task gets "Complete Task" as its second label, where a new task gets
            // "Add Task".
            await vm.SetDetails("Save Task", "Complete Task");
            OnOpenTaskForm(vm);
        }

        public void Reset()
        {
            initialLoad = false;
        }

        public async Task LoadTasks()
        {
            if (initialLoad == false)
            {
                // Set before awaiting, so a call made during the first load returns without
                // starting a second request.
                initialLoad = true;
                await LoadTasksAsync();
            }
        }

        public async Task RefreshTasks()
        {
            await LoadTasksAsync();
        }

        private async Task LoadTasksAsync()
        {
            LoadingTasks = true;
            // Clearing Tasks first empties any bound list while the request runs.
            Tasks = null;
            var viewModels = new List<TaskDetailViewModel>();

            // The query asks for the related action, assignee and rate, sorted by "-dueTimestamp"
            // and filtered by this action id, with a page size of 50.
            var loadedTasks = await api.Resources.Tasks.GetAll(new Dictionary<string, string>()
                                                         {
                                                             {"include", "action, assignee, rate"},
                                                             {"sort", "-dueTimestamp"},
                                                             {"action", actionId},
                                                             {"pageSize", "50"}
                                                         });

            // Each task view model receives this list view model and the shared API client, and
            // the server's order is kept.
            viewModels.AddRange(loadedTasks.Select(task => new TaskDetailViewModel(this, task, api)));

            // A new ObservableCollection replaces the old one instead of being filled in place, so
            // bindings see a single Tasks change.
            Tasks = new ObservableCollection<TaskDetailViewModel>(viewModels);

            LoadingTasks = false;
        }

        private void OnOpenTaskForm(TaskDetailViewModel vm)
        {
            OpenTaskFormEventHandler handler = OpenTaskForm;
            if (handler != null)
            {
                handler(vm);
            }
        }
    }
}
