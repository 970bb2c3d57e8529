/*
 * Holds search results as an item in the document explorer. Each dynamic action item becomes an
 * ActionListViewModel, built with the shared api instance and this object. The constructor builds
 * the first list, and AddResults appends later results. AddResults copies the current Contents and
 * the new items into a fresh list. Because Contents is replaced rather than changed in place, its
 * setter sees a different reference and raises a Contents notification.
 */
namespace Fenvirex.Office.Common.UI.ViewModels {
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Fenvirex.Api.Rest.Core.Messages.Responses;
    using Fenvirex.Office.Common.Api;
    using Fenvirex.Office.Common.Helpers;
    using Fenvirex.Office.Common.UI.Interfaces;

    #endregion

    public class SearchResultsViewModel : ViewModelBase, IDocumentExplorerItem {
        private string loadingText;
        private string emptyText;
        private List<IDocumentExplorerItem> contents;
        /// <summary>
        /// Stored as given to the constructor and not read anywhere in this class.
        /// </summary>
        public Tuple<string, ApiResourceResponse<object>, int> Search { get; set; }
        private readonly FenvirexApi api;

        #region Public Properties

        public string ActionId { get; private set; }

        public string FolderId { get; private set; }

        public string DocumentId { get; private set; }
        public bool LoadingContents { get; private set; }

        public string LoadingText {
            get { return loadingText; }
            set {
                if (value != loadingText) {
                    loadingText = value;
                    OnPropertyChanged("LoadingText");
                }
            }
        }

        public string EmptyText {
            get { return emptyText; }
            set {
                if (value != emptyText) {
                    emptyText = value;
                    OnPropertyChanged("EmptyText");
                }
            }
        }

        public List<IDocumentExplorerItem> Contents {
            get { return contents; }
            private set {
                if (value != contents) {
                    contents = value;
                    OnPropertyChanged("Contents");
                }
            }
        }

        public IDocumentExplorerItem Parent { get; set; }
        #endregion

        #region Constructors

        public SearchResultsViewModel(IEnumerable<dynamic> actionList, FenvirexApi api, Tuple<string, ApiResourceResponse<object>, int> search) {
            EmptyText = "No results";
            LoadingText = "Searching...";
            this.api = api;
            var actions = new List<ActionListViewModel>();
            // With a null actionList, Contents becomes an empty list rather than null.
            if (actionList != null) {
                actions.AddRange((
                    from dynamic a in actionList
                    select new ActionListViewModel(a, api, this)
                    ));
            }
            Contents = new List<IDocumentExplorerItem>(actions);
            Search = search;
        }
        #endregion

        public void AddResults(IEnumerable<dynamic> actionList) {
            var actions = new List<IDocumentExplorerItem>();
            if (Contents != null) {
                actions.AddRange(Contents);
            }
            if (actionList != null) {
                actions.AddRange(from dynamic a in actionList
                                 select new ActionListViewModel(a, this.api, this));
            }
            // A new list is built so that the setter's reference check passes and views bound to
            // Contents refresh; adding to the existing list would not notify. For example, 10
            // existing items plus 5 new ones give a new list of 15.
            Contents = new List<IDocumentExplorerItem>(actions);
        }
    }
}
