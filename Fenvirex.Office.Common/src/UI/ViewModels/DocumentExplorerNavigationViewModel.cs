/*
 * Tracks navigation through a tree of document explorer items. It keeps a current item, the path
 * from the root down to that item, and back and forward history stacks, and it raises
 * NavigationItemChanged when the user moves. SelectItem starts a new move: it pushes the current
 * item onto BackHistory and clears ForwardHistory. Up and NavigateToItem use SelectItem, while
 * Back and Forward pop the last entry of one stack and push the current item onto the other. Each
 * of these moves goes through SetItem, which rebuilds DocumentExplorerPath, and Debug then logs
 * both histories if either holds the same item twice.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.UI.Interfaces;

namespace Fenvirex.Office.Common.UI.ViewModels
{
    public class DocumentExplorerNavigationViewModel : ViewModelBase
    {
        public IDocumentExplorerItem CurrentItem
        {
            get { return currentItem; }
            // Change notification is raised only when a different reference is assigned.
            set { if (value != currentItem) { currentItem = value; OnPropertyChanged("CurrentItem"); } }
        }

        public ObservableCollection<IDocumentExplorerItem> DocumentExplorerPath
        {
            get { return documentExplorerPath; }
            set { if (value != documentExplorerPath) { documentExplorerPath = value; OnPropertyChanged("DocumentExplorerPath"); } }
        }
        public ObservableCollection<IDocumentExplorerItem> BackHistory
        {
            get { return backHistory; }
            set { if (value != backHistory) { backHistory = value; OnPropertyChanged("BackHistory"); } }
        }
        public ObservableCollection<IDocumentExplorerItem> ForwardHistory
        {
            get { return forwardHistory; }
            set { if (value != forwardHistory) { forwardHistory = value; OnPropertyChanged("ForwardHistory"); } }
        }

        private IDocumentExplorerItem currentItem;
        private ObservableCollection<IDocumentExplorerItem> documentExplorerPath;
        private ObservableCollection<IDocumentExplorerItem> backHistory;
        private ObservableCollection<IDocumentExplorerItem> forwardHistory;

        /// <summary>
        /// Only the histories are created here, so CurrentItem and DocumentExplorerPath stay null
        /// until the first SetItem.
        /// </summary>
        public DocumentExplorerNavigationViewModel()
        {
            this.ForwardHistory = new ObservableCollection<IDocumentExplorerItem>();
            this.BackHistory = new ObservableCollection<IDocumentExplorerItem>();
        }

        /// <summary>
        /// Does nothing when there is no current item or the current item has no Parent; otherwise
        /// the move is recorded in BackHistory like any new selection.
        /// </summary>
        public void Up()
        {
            if (this.CurrentItem != null)
            {
                IDocumentExplorerItem parent = this.CurrentItem.Parent;

                if (parent != null)
                {
                    this.SelectItem(parent);
                    OnNavigationItemChanged(parent);
                }
            }
            Debug("Up");
        }
        
        public void Forward()
        {
            // Each history list is used as a stack whose top is its last element.
            IDocumentExplorerItem item = this.ForwardHistory.LastOrDefault();
            if (item != null)
            {
                this.BackHistory.Add(this.CurrentItem);
                // Example: with BackHistory [A, B] and current C, Back leaves ForwardHistory [C],
                // BackHistory [A] and current B; Forward then reverses that exactly.
                this.ForwardHistory.RemoveAt(this.ForwardHistory.Count - 1);
                this.SetItem(item);
                OnNavigationItemChanged(item);
            }
            Debug("Forward");
        }

        public void Back()
        {
            IDocumentExplorerItem item = this.BackHistory.LastOrDefault();
            if (item != null)
            {
                this.ForwardHistory.Add(this.CurrentItem);
                this.BackHistory.RemoveAt(this.BackHistory.Count - 1);
                this.SetItem(item);
                OnNavigationItemChanged(item);
            }
            Debug("Back");

        }

        /// <summary>
        /// The comparison is by reference, so choosing the current item again adds no history entry
        /// and raises no event.
        /// </summary>
        public void NavigateToItem(IDocumentExplorerItem item)
        {
            if (this.CurrentItem != item)
            {
                this.SelectItem(item);
                OnNavigationItemChanged(item);
            }
            Debug("NavigateToItem");
        }

        /// <summary>
        /// Unlike NavigateToItem, this does not raise NavigationItemChanged.
        /// </summary>
        public void SelectItem(IDocumentExplorerItem item)
        {
            // A new selection discards the forward history, so Forward has nothing to return to
            // after branching off.
            ForwardHistory.Clear();
            if (CurrentItem != null)
            {
                this.BackHistory.Add(this.CurrentItem);
            }
            this.SetItem(item);
            
            Debug("SelectedItem");
        }

        /// <summary>
        /// Diagnostics only: it reads the histories and writes to the log without changing any
        /// state.
        /// </summary>
        private void Debug(string method)
        {
            
            bool forwardHistoryOutOfSync = false;
            bool backHistoryOutOfSync = false;

            // Grouping by item flags the list when any group has a count above one, meaning the
            // same item appears more than once.
            if (this.ForwardHistory.GroupBy(x => x).Select(g => new { g, count = g.Count() }).OrderByDescending(a=>a.count).Select(a => new { a.g.Key, Count = a.count }).Any(v => v.Count > 1))
            {
                forwardHistoryOutOfSync = true;
            }

            if (this.BackHistory.GroupBy(x => x).Select(g => new { g, count = g.Count() }).OrderByDescending(a => a.count).Select(a => new { a.g.Key, Count = a.count }).Any(v => v.Count > 1))
            {
                backHistoryOutOfSync = true;
            }

            if (forwardHistoryOutOfSync || backHistoryOutOfSync)
            {
                ErrorHelper.LogMessage("Debug:" + method);
                if (forwardHistoryOutOfSync)
                {
                    ErrorHelper.LogMessage("ForwardHistory out of sync");
                    foreach (var item in this.ForwardHistory)
                    {
                        // Each entry is logged with its action id and its document id, or its
                        // folder id when the document id is null or empty.
                        ErrorHelper.LogMessage("a" + item.ActionId + " " + (string.IsNullOrEmpty(item.DocumentId) ? item.FolderId : item.DocumentId));
                    }
                }
                if (backHistoryOutOfSync)
                {
                    ErrorHelper.LogMessage("BackHistory out of sync");
                    foreach (var item in this.BackHistory)
                    {
                        ErrorHelper.LogMessage("a" + item.ActionId + " " + (string.IsNullOrEmpty(item.DocumentId) ? item.FolderId : item.DocumentId));
                    }

                }
            }
        }
        
        private void SetItem(IDocumentExplorerItem item)
        {
            this.CurrentItem = item;
            this.SetPath();   
        }

        /// <summary>
        /// A new collection is assigned each time, so the path property always raises a change;
        /// with no current item the path is empty.
        /// </summary>
        private void SetPath()
        {
            ObservableCollection<IDocumentExplorerItem> path = new ObservableCollection<IDocumentExplorerItem>();

            if (this.CurrentItem != null)
            {
                path = AddItemsToPath(path, this.CurrentItem);
            }
            
            this.DocumentExplorerPath = path;
        }

        /// <summary>
        /// The recursion appends the item, then each ancestor, until Parent is null, and only that
        /// last call reverses the list. Example: Doc under Folder under Root collects [Doc, Folder,
        /// Root] and returns [Root, Folder, Doc].
        /// </summary>
        private ObservableCollection<IDocumentExplorerItem> AddItemsToPath(ObservableCollection<IDocumentExplorerItem> path, IDocumentExplorerItem item)
        {
            if (item != null)
            {
                path.Add(item);

                return AddItemsToPath(path, item.Parent);
            }

            return new ObservableCollection<IDocumentExplorerItem>(path.Reverse());
        }

        #region Events

        public delegate void NavigationItemChangedEventHandler(IDocumentExplorerItem item);
        public event NavigationItemChangedEventHandler NavigationItemChanged;
        private void OnNavigationItemChanged(IDocumentExplorerItem item)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            NavigationItemChangedEventHandler handler = NavigationItemChanged;
            if (handler != null)
            {
                handler(item);
            }
        }

        #endregion
    }
}
