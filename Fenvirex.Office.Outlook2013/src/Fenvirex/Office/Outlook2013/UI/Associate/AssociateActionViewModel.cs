/*
 * Lets the user attach the open Outlook mail item to an action fetched from the Fenvirex API.
 * SetDetails stores the mail and starts a search with an empty term. Each GetActions call restarts
 * a half-second DispatcherTimer, so only a pause in typing reaches the API. When the timer fires,
 * an empty term asks for actions related to the mail, and any other term runs a text search.
 * LinkAction then either marks the mail with the chosen action or uploads it first, raising
 * ActionAssociated on success.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Fenvirex.Api;
using Fenvirex.Api.Messages;
using Microsoft.Office.Interop.Outlook;
using System.Windows.Threading;

namespace Fenvirex.Office.Outlook2013.UI.Associate
{
    public class AssociateActionViewModel : ViewModelBase
    {
        private ObservableCollection<ActionListViewModel> actions;

        /// <summary>
        /// GetActions sets this to null while a query is pending. When results arrive it is
        /// replaced with a new collection rather than changed in place.
        /// </summary>
        public ObservableCollection<ActionListViewModel> Actions
        {
            get { return actions; }
            set
            {
                if (value != actions)
                {
                    actions = value;
                    OnPropertyChanged("Actions");
                }
            }
        }

        private readonly FenvirexApiClient api;
        private MailItem mail;
        private readonly Configuration config;
        /// <summary>
        /// Delay timer: every GetActions call stops and restarts it, so it fires 0.5 s after the
        /// last call.
        /// </summary>
        private readonly DispatcherTimer searchTimer;

        private string searchTerm;
        /// <summary>
        /// GetActionsAsync returns without querying while this is true. GetActions holds it true
        /// only while it stops the timer and clears the list.
        /// </summary>
        private bool searchReset;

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

        private string actionAlias;

        public string ActionAlias
        {
            get { return actionAlias; }
            set
            {
                if (value != actionAlias)
                {
                    actionAlias = value;
                    OnPropertyChanged("ActionAlias");
                }
            }
        }

        private bool emailUploaded;

        public bool EmailUploaded
        {
            get { return emailUploaded; }
            set
            {
                if (value != emailUploaded)
                {
                    emailUploaded = value;
                    OnPropertyChanged("EmailUploaded");
                }
            }
        }

        private bool linking;

        public bool Linking
        {
            get { return linking; }
            set
            {
                if (value != linking)
                {
                    linking = value;
                    OnPropertyChanged("Linking");
                }
            }
        }

        public string AddinVersion { get { return Fenvirex.Api.Constants.VersionText; } }

        public event ActionAssociatedEventHandler ActionAssociated;

        public delegate void ActionAssociatedEventHandler();

        /// <summary>
        /// The timer is created stopped. ActionAlias is copied from the configuration once and is
        /// not read back from it later.
        /// </summary>
        public AssociateActionViewModel(FenvirexApiClient api, Configuration config)
        {
            this.api = api;
            this.config = config;
            
            this.searchTimer = new DispatcherTimer();
            this.searchTimer.Tick += DelayedGetActions;
            this.searchTimer.Interval = TimeSpan.FromSeconds(0.5);

            this.ActionAlias = config.ActionAlias;
        }

        public void SetDetails(MailItem mail)
        {
            this.mail = mail;

            // Get actions
            this.GetActions(string.Empty);
        }

        /// <summary>
        /// Example: typing "ab" and then "abc" within half a second stops the first countdown, so
        /// one query for "abc" runs 0.5 s after the last call.
        /// </summary>
        public void GetActions(string searchTerm)
        {
            this.searchReset = true;
            this.searchTimer.Stop();
            this.LoadingSearchResults = true;

            this.searchTerm = searchTerm;
            this.Actions = null;
            this.searchReset = false;

            this.searchTimer.Start();
        }

        private void DelayedGetActions(object sender, EventArgs e)
        {
            this.GetActionsAsync();
        }

        /// <summary>
        /// Runs as async void from the timer tick. Exceptions from the API are caught here, because
        /// nothing above could observe them.
        /// </summary>
        private async void GetActionsAsync()
        {
            if (this.searchReset)
            {
                return;
            }

            // A DispatcherTimer repeats, so without this stop the same query would be sent again
            // every half second.
            this.searchTimer.Stop();

            List<ActionListResult> actionList = null;
            // The term is captured before the await, so the check below can tell whether
            // GetActions changed it meanwhile.
            var term = this.searchTerm;
            try
            {
                // With a null or empty term the query uses the sender, every recipient address,
                // and the conversation and entry IDs of the mail.
                if (string.IsNullOrEmpty(this.searchTerm))
                {
                    List<string> recipients = new List<string>();
                    Recipients mailRecipients = this.mail.Recipients;
                    foreach (Recipient recipient in mailRecipients)
                    {
                        recipients.Add(recipient.Address);
                    }

                    actionList = await this.api.GetRelatedActionListAsync(this.mail.SenderEmailAddress, recipients, this.mail.ConversationID, this.mail.EntryID);
                }
                else
                {
                    actionList = await this.api.GetActionListAsync(this.searchTerm);
                }
            }
            catch (System.Exception ex)
            {
                // A failed query is traced and ends like a null result.
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }

            // A reply for a term the user has since changed is dropped; the newer query sets the
            // list and ends the loading state.
            if (term != this.searchTerm)
            {
                return;
            }

            // A null list, as left by a failed query, keeps Actions null but still ends the
            // loading state.
            if (actionList != null)
            {
                this.SetActionList(actionList);
            }

            this.LoadingSearchResults = false;
        }

        private void SetActionList(List<ActionListResult> actionList)
        {
            List<ActionListViewModel> actionListViewModels = new List<ActionListViewModel>();

            actionListViewModels.AddRange(actionList.Select(a => new ActionListViewModel(a)));

            this.Actions = new ObservableCollection<ActionListViewModel>(actionListViewModels);
        }

        public void LinkAction(ActionListViewModel avm)
        {
            this.Upload(avm);
        }

        /// <summary>
        /// Runs as async void. Linking brackets the whole call, and EmailUploaded is cleared first
        /// so it shows only this attempt.
        /// </summary>
        private async void Upload(ActionListViewModel avm)
        {
            this.EmailUploaded = false;
            this.Linking = true;

            var actionId = avm.ActionId;

            // Upload and assign
            if (!this.mail.Sent && !MailHelper.IsActionAssigned(this.mail))
            {
                MailHelper.SetActionProperties(avm, this.mail);
                this.OnActionAssociated();
            }
            else
            {
                var result = await MailHelper.UploadEmailAsync(this.mail, actionId, this.api);
                if (result)
                {
                    this.EmailUploaded = true;
                    MailHelper.SetActionProperties(avm, this.mail);
                    this.OnActionAssociated();
                }
                else
                {
                    MailHelper.RemoveMailProperties(this.mail);
                }
            }

            this.Linking = false;
        }

        private void OnActionAssociated()
        {
            if (this.ActionAssociated != null)
            {
                this.ActionAssociated();
            }
        }

        public void ResetAuth()
        {
            this.api.ResetAuth();
        }
    }
}
