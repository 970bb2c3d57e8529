/*
 * Drives an action search panel. Typing while autocomplete is open schedules a debounced search,
 * results arrive page by page from the API, and a navigation view model tracks which result set is
 * shown. Each search gets a new number in searchId and a fresh CancellationTokenSource. A response
 * is applied only while its number is still current and the debounce timer is idle, so stale
 * answers are dropped. currentSearch holds the term, the latest page response and the search
 * number. It is replaced when another page loads or when navigation switches to another result
 * set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenvirex.Office.Common.Helpers;
using System.Windows.Threading;
using Fenvirex.Office.Common.Api;
using System.Windows.Controls;
using Fenvirex.Office.Common.UI.ViewModels;
using Fenvirex.Office.Common.UI.Interfaces;
using Fenvirex.Api.Rest.Core.Messages.Responses;
using Fenvirex.Api.Rest.Core.Helpers;
using System.Threading;

namespace Fenvirex.Office.Common.UI.ViewModels.ActionExplorer
{
    public class ActionExplorerViewModel : ViewModelBase
    {
        #region Commands

        private ICommand m_textChangedCommand;

        public ICommand TextChangedCommand
        {
            get
            {
                // The command is created on first read. The setter can replace it.
                if (m_textChangedCommand == null)
                {
                    m_textChangedCommand = new RelayCommand(param => TextChanged_Executed(param));
                }

                return m_textChangedCommand;
            } // get
            set
            {
                m_textChangedCommand = value;
            } // set
        }

        #endregion

        #region Properties

        /// <summary>
        /// Held around each search and each next-page request. The search number is checked both
        /// before and after the awaited call, because it can change while waiting.
        /// </summary>
        private readonly AsyncLock requestLock = new AsyncLock();

        /// <summary>
        /// Replaced by every IncrementSearch after the previous source is cancelled. Only the
        /// search call takes its token; next-page loads do not.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();

        private FenvirexApi api;

        private bool loadingSearchResults;
        public bool LoadingSearchResults
        {
            get { return loadingSearchResults; }
            set
            {
                if (value != loadingSearchResults)
                {
                    loadingSearchResults = value;
                    OnPropertyChanged("LoadingSearchResults");
                }
            }
        }

        private bool loadingMoreResults;
        public bool LoadingMoreResults
        {
            get { return loadingMoreResults; }
            set
            {
                if (value != loadingMoreResults)
                {
                    loadingMoreResults = value;
                    OnPropertyChanged("LoadingMoreResults");
                }
            }
        }

        private bool moreResults;
        public bool MoreResults
        {
            get { return moreResults; }
            set
            {
                if (value != moreResults)
                {
                    moreResults = value;
                    OnPropertyChanged("MoreResults");
                }
            }
        }

        private bool loading;
        public bool Loading
        {
            get { return loading; }
            set
            {
                if (value != loading)
                {
                    loading = value;
                    OnPropertyChanged("Loading");
                }
            }
        }

        private string searchText;
        public string SearchText
        {
            get { return searchText; }
            set
            {
                if (value != searchText)
                {
                    searchText = value;
                    OnPropertyChanged("SearchText");
                }
            }
        }

        private string resultCountText;
        public string ResultCountText
        {
            get { return resultCountText; }
            set
            {
                if (value != resultCountText)
                {
                    resultCountText = value;
                    OnPropertyChanged("ResultCountText");
                }
            }
        }

        private string loadingText;
        public string LoadingText
        {
            get { return loadingText; }
            set
            {
                if (value != loadingText)
                {
                    loadingText = value;
                    OnPropertyChanged("LoadingText");
                }
            }
        }

        private string emptyText;
        public string EmptyText
        {
            get { return emptyText; }
            set
            {
                if (value != emptyText)
                {
                    emptyText = value;
                    OnPropertyChanged("EmptyText");
                }
            }
        }

        private IDocumentExplorerItem currentItem;
        public IDocumentExplorerItem CurrentItem
        {
            get { return currentItem; }
            set
            {
                if (value != currentItem)
                {
                    currentItem = value;
                    OnPropertyChanged("CurrentItem");
                }
            }
        }

        /// <summary>
        /// Unlike the other properties, this one raises no change notification.
        /// </summary>
        public IDocumentExplorerItem SelectedItem { get; set; }

        private DocumentExplorerNavigationViewModel navigationViewModel;
        public DocumentExplorerNavigationViewModel NavigationViewModel
        {
            get { return navigationViewModel; }
            set
            {
                if (value != navigationViewModel)
                {
                    navigationViewModel = value;
                    OnPropertyChanged("NavigationViewModel");
                }
            }
        }

        #endregion

        #region Constructor
        public ActionExplorerViewModel(FenvirexApi api)
        {
            this.api = api;
            LoadingText = "Searching...";
            EmptyText = "No results";

            // Set up search
            searchTimer = new DispatcherTimer();
            // Half a second of debounce. Each keystroke stops and restarts the timer in
            // SearchActions, so the search runs only after typing pauses. The Tick handler is
            // attached there, not here.
            searchTimer.Interval = TimeSpan.FromSeconds(.5);

            // Docs
            NavigationViewModel = new DocumentExplorerNavigationViewModel();
            NavigationViewModel.NavigationItemChanged += NavigationViewModel_NavigationItemChanged;
        }

        #endregion

        #region Event Handlers

        private void TextChanged_Executed(object parameter)
        {
            object[] parameters = parameter as object[];
            // Expects an object[] with the TextBox at index 0 and a boolean at index 2. Index 1 is
            // not read.
            TextBox sender = parameters[0] as TextBox;
            bool autocompleteOpen = (bool)parameters[2];
            // Searching happens only while the autocomplete list is open.
            if (autocompleteOpen && sender != null)
            {
                SearchActions(sender.Text);
            }
        }

        #endregion

        #region Search

        /// <summary>
        /// Set to null by Cleanup, which makes IsSearchCurrent false for every search.
        /// </summary>
        private DispatcherTimer searchTimer;
        private string searchTerm;
        /// <summary>
        /// Bumped by IncrementSearch, and overwritten by SetCurrentItem when navigation returns to
        /// an earlier result set.
        /// </summary>
        private int searchId;
        /// <summary>
        /// Item1 is the term, Item2 is the latest page response and Item3 is the search number.
        /// </summary>
        private Tuple<string, ApiResourceResponse<object>, int> currentSearch;


        public void SearchActions(string searchText)
        {
            // ResetSearch detaches the Tick handler before it is attached again below, so at most
            // one subscription exists.
            ResetSearch();

            // IsNullOrWhiteSpace also catches empty text.
            if (!string.IsNullOrEmpty(searchText) && !string.IsNullOrWhiteSpace(searchText))
            {
                SetSearchDetails(searchText);
                searchTimer.Tick += DelayedGetActionsAsync;
                searchTimer.Start();
            }
            else
            {
                // Blank text still bumps the number and cancels the token, so any request in
                // flight is discarded.
                IncrementSearch();
                LoadingSearchResults = false;
            }
        }

        private void ResetSearch()
        {
            searchTimer.Stop();
            searchTimer.Tick -= DelayedGetActionsAsync;

            // Clear search
            currentSearch = null;
            ChangeCurrentItem(null);
        }

        private void SetSearchDetails(string searchText)
        {
            LoadingSearchResults = true;
            searchTerm = searchText;
        }

        /// <summary>
        /// The handler detaches itself, so each scheduled search fires once.
        /// </summary>
        private async void DelayedGetActionsAsync(object sender, EventArgs e)
        {
            ErrorHelper.LogMessage("DocumentExplorerViewModel.DelayedGetActionsAsync");
            searchTimer.Stop();
            searchTimer.Tick -= DelayedGetActionsAsync;

            // Numbering happens here rather than on each keystroke. Any earlier request waiting on
            // the lock or the API becomes stale, and its token is cancelled.
            int id = IncrementSearch();
            using (var releaser = await requestLock.LockAsync())
            {
                // By the time the lock is granted, newer typing may have restarted the timer or
                // bumped the number.
                if (IsSearchCurrent(id))
                {
                    Tuple<string, ApiResourceResponse<object>, int> results = await api.Resources.Actions.Search(searchTerm, id, cts.Token);
                    // Checked again because the awaited search may have been overtaken while it
                    // ran.
                    if (IsSearchCurrent(id))
                    {
                        currentSearch = results;
                        AddResults(results.Item2.Resources);
                        LoadingSearchResults = false;
                    }
                }
            }
        }

        /// <summary>
        /// The LoadingMoreResults flag makes a second call return at once while one is running.
        /// </summary>
        public async Task LoadMoreResultsAsync()
        {
            if (LoadingMoreResults)
            {
                return;
            }

            LoadingMoreResults = true;

            if (this.currentSearch != null)
            {
                int id = currentSearch.Item3;

                using (var releaser = await requestLock.LockAsync())
                {
                    if (IsSearchCurrent(id))
                    {

                        Paging paging = currentSearch.Item2.Paging;
                        // On page 2 of 3, page 3 is requested. On page 3 of 3, nothing is
                        // requested.
                        if (paging != null && paging.Page < paging.PageCount)
                        {
                            ApiResourceResponse<object> nextResults = await currentSearch.Item2.GetNextPage();
                            // A failed page keeps the current search as it was, so it can be asked again.
                            if (IsSearchCurrent(id) && nextResults.Success)
                            {
                                // The term and number are kept and the newest response is swapped
                                // in, so the next call pages on from it. Storing it on the result
                                // set as well lets navigation back to that set resume from the
                                // right page.
                                currentSearch = new Tuple<string, ApiResourceResponse<object>, int>(this.currentSearch.Item1, nextResults, id);
                                ((SearchResultsViewModel)CurrentItem).Search = currentSearch;
                                AddResults(nextResults.Resources);
                            }
                        }
                    }
                }
            }

            // Cleared even when there is no search or no page left.
            LoadingMoreResults = false;
        }

        private int IncrementSearch()
        {
            // Atomically increments the document explorer's Int variable and then updates the local easier-to-read variable.
            int localSearchId = System.Threading.Interlocked.Increment(ref searchId);
            if (cts != null)
            {
                cts.Cancel();
            }
            cts = new CancellationTokenSource();
            return localSearchId;
        }

        private bool IsSearchCurrent(int id)
        {
            // A running timer means a newer search is scheduled, so older results are refused even
            // if the number matches.
            return (id == searchId && searchTimer != null && !searchTimer.IsEnabled);
        }

        #endregion

        #region Actions Results / Selection

        /// <summary>
        /// The first page builds a new result set and navigates to it, and SetCurrentItem then
        /// fills in the counts. Later pages are appended and the counts are recomputed here.
        /// </summary>
        private void AddResults(IEnumerable<object> actionList)
        {
            SearchResultsViewModel currentCollection = CurrentItem as SearchResultsViewModel;

            if (currentCollection != null)
            {
                currentCollection.AddResults(actionList);
                SetResultsInfo();
            }
            else
            {
                SearchResultsViewModel viewModel = new SearchResultsViewModel(actionList, api, currentSearch);

                ChangeCurrentItem(viewModel);
            }

            LoadingSearchResults = false;
        }

        private void SetResultsInfo()
        {
            // Needs currentSearch to be set. For example, 20 shown of 57 on page 1 of 3 gives "20
            // of 57 results" with MoreResults true. A single page gives "0 results", "1 result" or
            // "5 results".
            Paging paging = currentSearch.Item2.Paging;
            if (paging != null && paging.PageCount > 1)
            {
                ResultCountText = CurrentItem.Contents.Count + " of " + paging.RecordCount + " results";
                MoreResults = paging.Page < paging.PageCount;
            }
            else
            {
                MoreResults = false;
                ResultCountText = CurrentItem.Contents.Count + " result";
                if (CurrentItem.Contents.Count != 1)
                {
                    ResultCountText += "s";
                }
            }
        }

        #endregion

        #region Navigation

        private void NavigationViewModel_NavigationItemChanged(IDocumentExplorerItem item)
        {
            // Set the current level to item provided by event handler
            SetCurrentItem(item);
        }

        private void ChangeCurrentItem(IDocumentExplorerItem item)
        {
            // This path is for changes that start here. Changes that start in navigation arrive
            // through NavigationItemChanged and go straight to SetCurrentItem.
            NavigationViewModel.SelectItem(item);
            SetCurrentItem(item);
        }

        private void SetCurrentItem(IDocumentExplorerItem item)
        {
            CurrentItem = item;
            SelectItem(null);

            // Set Search Text
            if (item is SearchResultsViewModel && item != null)
            {
                SearchResultsViewModel viewModel = item as SearchResultsViewModel;
                // Restoring a stored set's search makes it current again: LoadMoreResultsAsync
                // pages from it, and any in-flight request with a newer number is discarded.
                currentSearch = viewModel.Search;
                searchId = currentSearch.Item3;
                SearchText = currentSearch.Item1;
                SetResultsInfo();
            }
        }

        public void SelectItem(IDocumentExplorerItem item)
        {
            SelectedItem = item;
        }

        #endregion

        #region Cleanup

        public override void Cleanup()
        {
            // A pending tick would otherwise still run the search with the timer gone.
            searchTimer.Stop();
            searchTimer.Tick -= DelayedGetActionsAsync;
            // With the timer gone, IsSearchCurrent is false, so a request already past the lock
            // discards its results.
            searchTimer = null;
            NavigationViewModel.NavigationItemChanged -= NavigationViewModel_NavigationItemChanged;
        }

        #endregion
    }
}
