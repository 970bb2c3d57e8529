/*
 * Drives a searchable list of actions that can be linked to a mail item. Typed text waits on a
 * half-second timer before a search request goes out. Suggestions come from the sender,
 * recipients, conversation and message id, and further pages are appended on demand. Every request
 * takes requestLock in turn and is tagged with a number from IncrementSearch, and IsSearchCurrent
 * drops any response whose number is no longer the latest or that arrives while a timed search is
 * pending. AddActions merges results into Actions and sets the count text and whether more pages
 * exist, while choosing an action raises ActionAssociated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Fenvirex.Api.Rest.Core.Helpers;
using Fenvirex.Api.Rest.Core.Messages.Responses;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.UI.ViewModels;

namespace Fenvirex.Office.Outlook2013.UI.ViewModels
{
    public class AssociateActionViewModel : ViewModelBase
    {
        private bool moreResults;
        private bool isOpen;
        private bool linking;
        private bool loadingMoreResults;
        private bool loadingSearchResults;
        private string actionAlias;
        private string resultCountText;

        /// <summary>
        /// Only one request runs at a time; a queued request rechecks IsSearchCurrent once it holds
        /// the lock, so one superseded while waiting skips its call.
        /// </summary>
        private readonly AsyncLock requestLock = new AsyncLock();

        private ObservableCollection<ActionListViewModel> actions;
        private readonly FenvirexApi api;
        private DispatcherTimer searchTimer;

        private string searchTerm;
        private string conversationId;
        private string messageId;
        private string senderEmailAddress;
        private List<string> recipientAddresses;

        /// <summary>
        /// Latest search number, raised by IncrementSearch and compared by IsSearchCurrent, so a
        /// response tagged with an older number is ignored.
        /// </summary>
        private int searchId;

        /// <summary>
        /// The search that LoadMoreResultsAsync continues: term, last page response, and the search
        /// number in Item3; null after a reset and for suggestion lists.
        /// </summary>
        private Tuple<string, ApiResourceResponse<object>, int> currentSearch;
        /// <summary>
        /// Cancelled and replaced on every IncrementSearch, so only the newest request holds a live
        /// token.
        /// </summary>
        private CancellationTokenSource cts;

        public AssociateActionViewModel(FenvirexApi api)
        {
            this.api = api;

            // Each SearchActions call restarts this timer, so a request goes out only after 0.5 s
            // without new input.
            searchTimer = new DispatcherTimer();
            searchTimer.Tick += DelayedGetActionsAsync;
            searchTimer.Interval = TimeSpan.FromSeconds(0.5);

            ActionAlias = api.ActionAlias;
        }

        public delegate void ActionAssociatedEventHandler(string actionId, string actionName);

        public event ActionAssociatedEventHandler ActionAssociated;

        public bool MoreResults
        {
            get
            {
                return moreResults;
            }
            set
            {
                if (value != moreResults)
                {
                    moreResults = value;

                    OnPropertyChanged("MoreResults");
                }
            }
        }

        public bool IsOpen
        {
            get
            {
                return isOpen;
            }
            set
            {
                if (value != isOpen)
                {
                    isOpen = value;

                    OnPropertyChanged("IsOpen");
                }
            }
        }

        public bool Linking
        {
            get
            {
                return linking;
            }
            set
            {
                if (value != linking)
                {
                    linking = value;

                    OnPropertyChanged("Linking");
                }
            }
        }

        public bool LoadingMoreResults
        {
            get
            {
                return loadingMoreResults;
            }
            set
            {
                if (value != loadingMoreResults)
                {
                    loadingMoreResults = value;

                    OnPropertyChanged("LoadingMoreResults");
                }
            }
        }

        public bool LoadingSearchResults
        {
            get
            {
                return loadingSearchResults;
            }
            set
            {
                if (value != loadingSearchResults)
                {
                    loadingSearchResults = value;

                    OnPropertyChanged("LoadingSearchResults");
                }
            }
        }

        public string ActionAlias
        {
            get
            {
                return actionAlias;
            }
            set
            {
                if (value != actionAlias)
                {
                    actionAlias = value;

                    OnPropertyChanged("ActionAlias");
                }
            }
        }

        public string ResultCountText
        {
            get
            {
                return resultCountText;
            }
            set
            {
                if (value != resultCountText)
                {
                    resultCountText = value;

                    OnPropertyChanged("ResultCountText");
                }
            }
        }

        public ObservableCollection<ActionListViewModel> Actions
        {
            get
            {
                return actions;
            }
            set
            {
                if (value != actions)
                {
                    actions = value;

                    OnPropertyChanged("Actions");
                }
            }
        }

        /// <summary>
        /// Stores the mail details that the parameterless GetSuggestedActionsAsync passes on; until
        /// this is called that overload sends nulls.
        /// </summary>
        public void SetInitialDetails(string senderEmailAddress, List<string> recipientAddresses, string conversationId, string messageId)
        {
            this.senderEmailAddress = senderEmailAddress;
            this.recipientAddresses = recipientAddresses;
            this.conversationId = conversationId;
            this.messageId = messageId;
        }

        private void OnActionAssociated(ActionListViewModel avm)
        {
            // Copying the handler keeps a subscriber leaving between the check and the call from
            // causing a null call; with no subscribers nothing is raised.
            var handler = ActionAssociated;
            handler?.Invoke(avm.ActionId, avm.ActionName);
        }

        public void SearchActions(String searchText)
        {
            // The old list and stored search are dropped at once, so stale results never show
            // under the new text.
            ResetSearch();

            if (!String.IsNullOrEmpty(searchText) && !String.IsNullOrWhiteSpace(searchText))
            {
                SetSearchDetails(searchText);

                // ResetSearch stopped the timer, so this begins a full 0.5 s wait again.
                searchTimer.Start();
            }
            else
            {
                // Blank text still bumps the search number and cancels the token, so a request in
                // flight or queued is discarded instead of filling the cleared list.
                IncrementSearch();

                LoadingSearchResults = false;
            }
        }

        public async Task GetSuggestedActionsAsync()
        {
            await GetSuggestedActionsAsync(senderEmailAddress, recipientAddresses, conversationId, messageId);
        }

        public async Task GetSuggestedActionsAsync(string senderEmailAddress, List<string> recipientAddresses, string conversationId, string messageId)
        {
            ResetSearch();

            // Opens the list and marks it loading with an empty term; this path never sets
            // currentSearch, so the count text takes the plain form and no more pages are offered.
            SetSearchDetails("");

            var id = IncrementSearch();

            using (await requestLock.LockAsync())
            {
                // Checked before the request so a call superseded while waiting for the lock sends
                // nothing.
                if (IsSearchCurrent(id))
                {
                    var actionList = await api.GetRelatedActionListAsync(senderEmailAddress, recipientAddresses, conversationId, messageId, cts.Token);

                    // Checked again because a newer search may have started while the request ran.
                    if (IsSearchCurrent(id))
                    {
                        AddActions(actionList);
                    }
                }
            }
        }

        private void ResetSearch()
        {
            searchTimer.Stop();

            Actions = null;

            currentSearch = null;
        }

        private void SetSearchDetails(string searchText)
        {
            LoadingSearchResults = true;

            IsOpen = true;
            searchTerm = searchText;
        }

        private async void DelayedGetActionsAsync(object sender, EventArgs e)
        {
            // Stopping first matters: IsSearchCurrent is false while the timer runs, so without
            // this every check below would fail.
            searchTimer.Stop();

            int id = IncrementSearch();

            using (await requestLock.LockAsync())
            {
                if (IsSearchCurrent(id))
                {
                    try
                    {
                        var response = await api.Resources.Actions.Search(searchTerm, id, cts.Token);

                        if (IsSearchCurrent(id))
                        {
                            // Stored so LoadMoreResultsAsync can page on from this response.
                            currentSearch = response;

                            AddActions(response.Item2.Resources);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed or cancelled request is logged instead of leaving this tick
                        // handler; the loading state ends unless a newer search now owns it.
                        ErrorHelper.LogException(ex, "Error searching actions");
                        if (IsSearchCurrent(id))
                        {
                            LoadingSearchResults = false;
                        }
                    }
                }
            }
        }

        public async Task LoadMoreResultsAsync()
        {
            // Calls made while a page is loading return at once, so only one next-page request
            // runs.
            if (LoadingMoreResults)
            {
                return;
            }

            LoadingMoreResults = true;

            if (currentSearch != null)
            {
                // Item3 is the number of the search that produced this response, so a page
                // finishing after a new search started is thrown away.
                int id = currentSearch.Item3;

                using (await requestLock.LockAsync())
                {
                    if (IsSearchCurrent(id))
                    {
                        var paging = currentSearch.Item2.Paging;

                        // Example: Page 2 of PageCount 3 asks for page 3; at 3 of 3 nothing is
                        // requested.
                        if (paging != null && paging.Page < paging.PageCount)
                        {
                            var response = await currentSearch.Item2.GetNextPage();

                            // A failed page keeps the stored search, so it can be asked for again.
                            if (IsSearchCurrent(id) && response.Success)
                            {
                                currentSearch = new Tuple<string, ApiResourceResponse<object>, int>(currentSearch.Item1, response, id);

                                AddActions(response.Resources);
                            }
                        }
                    }
                }
            }

            // Reset also when there was no stored search or no further page.
            LoadingMoreResults = false;
        }

        private int IncrementSearch()
        {
            // Interlocked.Increment returns the new value, which becomes this request's number.
            var id = Interlocked.Increment(ref searchId);

            if (cts != null)
            {
                cts.Cancel();
            }

            cts = new CancellationTokenSource();

            return id;
        }

        private bool IsSearchCurrent(int id)
        {
            // Current only if no later search was numbered, Cleanup has not nulled the timer, and
            // no timed search is waiting to fire.
            return id == searchId && searchTimer != null && !searchTimer.IsEnabled;
        }

        /// <summary>
        /// Appends rather than replaces: existing items are copied into a new list and a new
        /// collection assigned, so bindings see one Actions change; after ResetSearch Actions is
        /// null, so a new search starts empty.
        /// </summary>
        private void AddActions(List<dynamic> actionList)
        {
            var list = new List<ActionListViewModel>();

            if (Actions != null)
            {
                list.AddRange(Actions);
            }

            list.AddRange(actionList.Select(a => new ActionListViewModel(a)));

            Actions = new ObservableCollection<ActionListViewModel>(list);

            // Example: 20 loaded, RecordCount 55, page 1 of 3 gives "20 of 55 results" with
            // MoreResults true.
            if (currentSearch?.Item2?.Paging != null && currentSearch.Item2.Paging.PageCount > 1)
            {
                var paging = currentSearch.Item2.Paging;

                ResultCountText = Actions.Count + " of " + paging.RecordCount + " results";
                MoreResults = paging.Page < paging.PageCount;
            }
            else
            {
                // No paging or a single page: 1 gives "1 result", while 0 or 7 give "0 results" or
                // "7 results".
                MoreResults = false;
                ResultCountText = Actions.Count + " result";

                if (actions.Count != 1)
                {
                    ResultCountText += "s";
                }
            }

            LoadingSearchResults = false;
        }

        public void LinkAction(ActionListViewModel avm)
        {
            // Linking is set before the event is raised, and nothing in this class sets it back to
            // false.
            Linking = true;

            OnActionAssociated(avm);
        }

        public new void Cleanup()
        {
            // With the timer null, IsSearchCurrent returns false for every id, so responses still
            // arriving are ignored.
            searchTimer.Tick -= DelayedGetActionsAsync;

            searchTimer = null;
        }
    }
}
