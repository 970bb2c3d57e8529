/*
 * Drives the main pane for one mail item. It combines an API client, two child view models and an
 * update checker to decide whether the pane shows a server-side action association, a draft's
 * locally stored association, or search and suggestions for linking one. Initialize stores the
 * mail wrapper and must run before the members that use it. SetState is the central step: auth
 * changes, new associations, dissociation and refreshes all end by calling it. It closes
 * sub-views, reads properties stored on the mail and, for sent mail, looks up associations by
 * unique message id. Cleanup detaches every handler the constructor attached and releases the
 * mail.
 */
namespace Fenvirex.Office.Outlook2013.UI.ViewModels
{
    using Common;
    using Common.Api;
    using Common.Helpers;

    using Helpers;

    using Microsoft.CSharp.RuntimeBinder;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Api.Rest.Core.Messages.Responses;

    using Common.UI.ViewModels;

    /// <summary>
    /// Exposes flags and child view models for the view to bind. Each event below is re-raised or
    /// triggered from here, so the host window opens the matching form.
    /// </summary>
    public class LayoutViewModel : ViewModelBase
    {
        /// <summary>
        /// The constructor wires ActionViewModel.OpenTaskForm to OnOpenTaskForm, so a request from
        /// the action view is forwarded unchanged through this event.
        /// </summary>
        public delegate void OpenTaskFormEventHandler(TaskDetailViewModel vm);
        public event OpenTaskFormEventHandler OpenTaskForm;
        private void OnOpenTaskForm(TaskDetailViewModel vm)
        {
            // Copying the delegate to a local before the null test means a handler removed between
            // the test and the call cannot leave a null delegate to invoke.
            OpenTaskFormEventHandler handler = OpenTaskForm;
            if (handler != null)
            {
                handler(vm);
            }
        }

        public delegate void OpenAuthorizationFormEventHandler();
        public event OpenAuthorizationFormEventHandler OpenAuthorizationForm;
        private void OnOpenAuthorizationForm()
        {
            OpenAuthorizationFormEventHandler handler = OpenAuthorizationForm;
            if (handler != null)
            {
                handler();
            }
        }

        public delegate void OpenSettingsEventHandler();
        public event OpenSettingsEventHandler OpenSettings;
        private void OnOpenSettings()
        {
            OpenSettingsEventHandler handler = OpenSettings;
            if (handler != null)
            {
                handler();
            }
        }

        #region Properties

        #region Binding Commands
        /// <summary>
        /// Built lazily on the first get. If the setter assigns a command, later gets return that
        /// one instead of creating a RelayCommand.
        /// </summary>
        private ICommand m_textChangedCommand;
        public ICommand TextChangedCommand
        {
            get { 
                if (this.m_textChangedCommand == null)
                {
                    this.m_textChangedCommand = new RelayCommand(
                        param => this.TextChanged_Executed(param)
                    );
                }
                return this.m_textChangedCommand; 
            }
            set {  this.m_textChangedCommand = value;}
        }
        #endregion

        /// <summary>
        /// Mirrors api.Authorized. It is read in the constructor and again on every SetState.
        /// </summary>
        private bool authorized;
        public bool Authorized
        {
            get { return authorized; }
            set
            {
                // Setters in this class raise PropertyChanged only when the value differs, so
                // SetState's repeated assignments do not refresh unchanged bindings.
                if (authorized != value)
                {
                    authorized = value;
                    OnPropertyChanged("Authorized");
                }
            }
        }

        /// <summary>
        /// Cleared in ApiAuthChanged once the new state has been computed.
        /// </summary>
        private bool authorizing;
        public bool Authorizing
        {
            get { return authorizing; }
            set
            {
                if (authorizing != value)
                {
                    authorizing = value;
                    OnPropertyChanged("Authorizing");
                }
            }
        }

        private bool associated;
        public bool Associated
        {
            get { return associated; }
            set
            {
                if (associated != value)
                {
                    associated = value;
                    OnPropertyChanged("Associated");
                }
            }
        }

        private string actionAlias;
        public string ActionAlias
        {
            get { return actionAlias; }
            set
            {
                if (actionAlias != value)
                {
                    actionAlias = value;
                    OnPropertyChanged("ActionAlias");
                }
            }
        }        
        
        /// <summary>
        /// True only while Initialize awaits the first version check.
        /// </summary>
        private bool initializing;
        public bool Initializing
        {
            get { return initializing; }
            set
            {
                if (initializing != value)
                {
                    initializing = value;
                    OnPropertyChanged("Initializing");
                }
            }
        }

        private bool updateAvailable;
        public bool UpdateAvailable
        {
            get { return updateAvailable; }
            set
            {
                if (updateAvailable != value)
                {
                    updateAvailable = value;
                    OnPropertyChanged(nameof(UpdateAvailable));
                }
            }
        }

        private bool updateRequired;
        public bool UpdateRequired
        {
            get { return updateRequired; }
            set
            {
                if (updateRequired != value)
                {
                    updateRequired = value;
                    OnPropertyChanged(nameof(UpdateRequired));
                }
            }
        }

        /// <summary>
        /// Starts true in the constructor. SetState sets it true and then false again on each of
        /// its return paths.
        /// </summary>
        private bool loading;
        public bool Loading
        {
            get { return loading; }
            set
            {
                if (loading != value)
                {
                    loading = value;
                    OnPropertyChanged("Loading");
                }
            }
        }

        /// <summary>
        /// Set when the message id cannot be read or an association lookup fails. It is reset to
        /// false at the start of each SetState.
        /// </summary>
        private bool reload;
        public bool Reload
        {
            get { return reload; }
            set
            {
                if (reload != value)
                {
                    reload = value;
                    OnPropertyChanged(nameof(Reload));
                }
            }
        }

        /// <summary>
        /// Read-only with no change notification, because the value comes from a constant.
        /// </summary>
        public string AddinVersion
        {
            get
            {
                return Common.Constants.VersionText;
            }
        }

        private ActionViewModel actionViewModel;
        public ActionViewModel ActionViewModel
        {
            get { return this.actionViewModel; }
            set
            {
                if (this.actionViewModel != value)
                {
                    this.actionViewModel = value;
                    OnPropertyChanged("ActionViewModel");
                }
            }
        }

        private AssociateActionViewModel associateActionViewModel;
        public AssociateActionViewModel AssociateActionViewModel
        {
            get { return this.associateActionViewModel; }
            set
            {
                if (this.associateActionViewModel != value)
                {
                    this.associateActionViewModel = value;
                    OnPropertyChanged("AssociateActionViewModel");
                }
            }
        }
        #endregion

        #region Fields
        private readonly FenvirexApi api;
        /// <summary>
        /// Null until Initialize and after Cleanup. SaveMail and ShowSuggestedActions test for
        /// null; the other members that use it do not.
        /// </summary>
        MailWrapper mail;
        private VersionCheck versionCheck;
        #endregion

        #region Constructor
        /// <summary>
        /// The child view models are stored through their fields, not their properties, so no
        /// PropertyChanged is raised during construction. Loading starts true so the view shows
        /// loading until the first SetState.
        /// </summary>
        public LayoutViewModel(FenvirexApi api, ActionViewModel actionViewModel, AssociateActionViewModel associateActionViewModel, VersionCheck versionCheck)
        {
            this.api = api;
            this.associateActionViewModel = associateActionViewModel;
            this.actionViewModel = actionViewModel;
            this.versionCheck = versionCheck;
            this.Loading = true;
            this.Authorized = api.Authorized;
            this.UpdateRequired = versionCheck.RequiresUpdate;
            this.UpdateAvailable = versionCheck.UpdateAvailable;

            // Each subscription added here is removed again in Cleanup.
            AuthChangedEventManager.AddHandler(api, ApiAuthChanged);

            associateActionViewModel.ActionAssociated += ActionChanged;
            actionViewModel.OpenTaskForm += OnOpenTaskForm;
            actionViewModel.AttachmentViewModel.AddAttachment += attachmentsViewModel_AddAttachment;
            versionCheck.UpdateRequired += versionCheck_UpdateRequired;
        }
        #endregion

        #region Public Methods
        
        /// <summary>
        /// The version check runs only when CheckRun is false, so later mails skip it. Initializing
        /// falls only after the awaited check has finished.
        /// </summary>
        internal async Task Initialize(MailWrapper mail)
        {
            this.mail = mail;
            if (!versionCheck.CheckRun)
            {
                Initializing = true;
                //check for addin update
                await versionCheck.CheckForUpdate();
            }
            Initializing = false;

            //setting state with away for setProperties to ensure the flag is updated
            await SetState();
        }

        /// <summary>
        /// Re-reads both flags from the checker each time it signals, rather than trusting any one
        /// value.
        /// </summary>
        private void versionCheck_UpdateRequired()
        {
            this.UpdateRequired = versionCheck.RequiresUpdate;
            this.UpdateAvailable = versionCheck.UpdateAvailable;
        }

        /// <summary>
        /// async void because it is an event handler. Authorizing is cleared only after SetState
        /// completes, so the view keeps its authorizing state until the new state is ready.
        /// </summary>
        private async void ApiAuthChanged(object sender, EventArgs eventArgs)
        {
            ErrorHelper.LogMessage("LayoutViewModel.ApiAuthChanged");
            await this.SetState();
            this.Authorizing = false;
        }

        /// <summary>
        /// The binding passes an object array. Index 0 is the TextBox and index 2 is a bool
        /// deciding whether to search; index 1 is not read. The association popup opens whether or
        /// not a search runs.
        /// </summary>
        private void TextChanged_Executed(object parameter)
        {
            SaveMail();

            this.AssociateActionViewModel.IsOpen = true;

            object[] arguments = parameter as object[];
            TextBox textBox = arguments[0] as TextBox;
            if ((bool)arguments[2] && textBox != null)
            {
                this.AssociateActionViewModel.SearchActions(textBox.Text);
            }
        }

        /// <summary>
        /// Saves only a mail that exists and is unsaved. SetState resolves nothing for unsaved
        /// mail, so search and suggestions save first.
        /// </summary>
        public void SaveMail()
        {
            if (mail != null && !mail.Saved)
            {
                ErrorHelper.LogMessage("LayoutViewModel.SaveMail saving");
                mail.SaveUnsavedMailItem();
            }
        }

        public void SearchActions(string searchText)
        {
            SaveMail();
            this.AssociateActionViewModel.SearchActions(searchText);
        }        

        /// <summary>
        /// Adds the file chosen in the attachment view to the current mail.
        /// </summary>
        void attachmentsViewModel_AddAttachment(string filepath, string fileName)
        {
           this.mail.AddAttachment(filepath, fileName);
        }

        /// <summary>
        /// For sent mail, the upload runs only if the item is saved, and state is refreshed only
        /// when the upload returns true. For a draft, the association is written onto the mail with
        /// the current user's OrgKey, and state is refreshed even if that write fails. Linking is
        /// cleared on every branch.
        /// </summary>
        async void ActionChanged(string actionId, string actionName)
        {
            ErrorHelper.LogMessage("LayoutViewModel.ActionChanged");

            if (mail.Sent)
            {
                if (mail.Saved)
                {
                    if (await mail.UploadEmailAsync(actionId, actionName, api))
                    {
                        await SetState();
                    }
                }
                else
                {
                    ErrorHelper.LogMessage("LayoutViewModel.ActionChanged mailitem unsaved");
                    ShowMessage("Unable to upload mailitem");
                }
            }
            else
            {
                if (!mail.SetAssociation(actionId, actionName, api.CurrentUser.OrgKey))
                {
                    ErrorHelper.LogMessage("LayoutViewModel.ActionChanged Unable to set action association on draft");
                    ShowMessage("Error setting mail association on draft");
                }
                await SetState();
            }

            this.AssociateActionViewModel.Linking = false;
        }
       
        /// <summary>
        /// When a server association id exists, the server record is deleted first. Local mail
        /// properties are removed only if the delete succeeds, so a failed delete leaves the mail
        /// still linked after SetState. Without an id, as with a draft's local association, only
        /// the properties are removed.
        /// </summary>
        public async Task DissociateEmail()
        {
            ErrorHelper.LogMessage("LayoutViewModel.DissociateEmail");

            if (!string.IsNullOrEmpty(actionViewModel.EmailAssociationId))
            {
                ApiDeleteResponse response = await api.Resources.EmailAssociations.DeleteAsync(new[] { this.actionViewModel.EmailAssociationId });
                if (!response.Success)
                {
                    ErrorHelper.LogMessage("LayoutViewModel.DissociateEmail error removing association");
                    ShowError("Failed to remove email association");
                }
                else
                {
                    this.mail.RemoveMailProperties();
                }
            }
            else
            {
                this.mail.RemoveMailProperties();
            }
            // Runs on every branch, including after a failed delete, followed by a full state
            // recompute.
            actionViewModel.ResetSubviews();
            await this.SetState();
        }

        public async Task RefreshState()
        {
            await this.SetState();
        }

        /// <summary>
        /// Saved sent mail uses the parameterless lookup. Otherwise the mail is saved first, and
        /// sender, recipients, conversation id and a null message id are passed instead. Does
        /// nothing when no mail is set.
        /// </summary>
        public async Task ShowSuggestedActions()
        {
            if(mail != null)
            {
                if (mail.Saved && mail.Sent)
                {
                    await this.associateActionViewModel.GetSuggestedActionsAsync();
                }
                else
                {
                    SaveMail();

                    List<string> recipients = mail.GetRecipientAddressList(false);
                    string sender = mail.GetSenderSmtpAddress();
                    await this.associateActionViewModel.GetSuggestedActionsAsync(sender, recipients, mail.ConversationId, null);
                }
            }

            return;
        }
        #endregion

        #region Private Methods
        
        /// <summary>
        /// All calls shown pass no argument, so the association is always looked up from the server
        /// for sent mail. Sub-views are closed first so none stays open over a state that may
        /// change.
        /// </summary>
        private async Task SetState(dynamic emailAssociation = null)
        {
            this.CloseSubViews();

            this.Loading = true;
            this.ActionAlias = this.api.ActionAlias;
            this.Authorized = this.api.Authorized;
            this.Reload = false;

            // Only authorized, saved mail is resolved further. Anything else is simply marked not
            // associated.
            if (Authorized && mail != null && mail.Saved)
            {
                //get saved organization
                string savedOrgKey = mail.GetSavedOrgKey();

                string messageId = null;

                // Sent mail is matched to server records by its unique message id. Drafts skip
                // this block and rely on stored properties.
                if (mail.Sent) //check if the email data matches what is saved against the mail
                {
                    messageId = mail.GetUniqueMessageId();
                    
                    // Without a message id, nothing can be looked up. The pane is flagged for
                    // reload and loading stops.
                    if (messageId == null)
                    {
                        Reload = true;
                        Loading = false;
                        return;
                    }

                    var savedEmailId = mail.GetMailProperty("FenviRexEmailId");
                    if (emailAssociation == null)
                    {
                        ApiResourceResponse<dynamic> response = await GetEmailAssociation(messageId);
                        if(response.Success)
                        {
                            if (response.Resources.Any())
                            {
                                // Prefers the association whose email was created by the current
                                // user. For example, with two results where only the second's
                                // createdBy equals UserId, the second is chosen; with no match,
                                // the first is taken.
                                emailAssociation = response.Resources.FirstOrDefault(a => a.email.links.createdBy == api.CurrentUser.UserId) ??
                                                    response.Resources.First();
                            }
                        }
                        else
                        {
                            Reload = true;
                            Loading = false;
                            return;
                        }
                    }

                    // Fallback for a mail that carries a stored email id from an earlier upload,
                    // belongs to the current org or to none, and has no association found by
                    // message id. The server email's unique id is updated to this message id and
                    // the lookup is repeated. If the update fails, the method continues with no
                    // association.
                    if (!string.IsNullOrEmpty(savedEmailId) && (savedOrgKey == api.CurrentUser.OrgKey || string.IsNullOrEmpty(savedOrgKey)) && emailAssociation == null)
                    {
                        var response = await api.Resources.Emails.UpdateUniqueId(savedEmailId, messageId);
                        if (response.Success && response.Resources.Any())
                        {      
                            response = await GetEmailAssociation(messageId);
                            if(response.Success)
                            {
                                if (response.Resources.Any())
                                {
                                    // This retry takes the first result without the createdBy
                                    // preference used above.
                                    emailAssociation = response.Resources.First();
                                }
                            }
                            else
                            {                                
                                Reload = true;
                                Loading = false;
                                return;
                            }
                        }
                    }
                }

                if (mail != null)
                {
                    //if email association
                    if (emailAssociation != null && emailAssociation.email.externalReference != "incomplete")
                    {
                        var actionId = emailAssociation.action.id.ToString();
                        var emailAssociationId = emailAssociation.id.ToString();
                        var emailId = emailAssociation.links.email;
                        var actionName = emailAssociation.action.name;

                        // The last argument is true only for drafts. The resolved action is then
                        // written back onto the mail under the current user's org key.
                        actionViewModel.SetInitialDetails(actionId, emailAssociationId, emailId, actionName, !mail.Sent);
                        mail.UpdateMailProperties(actionId, actionName, api.CurrentUser.OrgKey);
                        this.Associated = true;
                    }
                    else
                    {
                        string actionId = mail.GetMailProperty("ActionId");
                        // A draft linked only through its stored properties counts as associated,
                        // but only when the stored org key matches the current user's. Sent mail,
                        // or another org's stored link, falls through to unassociated.
                        if (!string.IsNullOrEmpty(actionId) && savedOrgKey == api.CurrentUser.OrgKey && !mail.Sent)
                        {
                            string actionName = mail.GetMailProperty("ActionName");
                            actionViewModel.SetInitialDetails(actionId, null, null, actionName, true);
                            this.Associated = true;
                        }
                        else
                        {
                            // Sent mail seeds the association view with sender, recipients,
                            // conversation id and message id. Drafts get no seed here.
                            if (mail.Sent)
                            {
                                List<string> recipients = mail.GetRecipientAddressList(false);
                                string sender = mail.GetSenderSmtpAddress();
                                associateActionViewModel.SetInitialDetails(sender,
                                                                           recipients,
                                                                           mail.ConversationId,
                                                                           messageId);
                            }
                            this.Associated = false;
                        }
                    }
                }
            }
            else
            {
                this.Associated = false;
            }

            this.Loading = false;
            return;
        }

        private async Task<ApiResourceResponse<dynamic>> GetEmailAssociation(string messageId)
        {
            // Single quotes are backslash-escaped first, and the result is then URI-escaped,
            // because the value is placed inside a quoted filter string.
            messageId = messageId.Replace("'", "\\'");
            //Get Email Association for account and email
            var options = new Dictionary<string, string>
                {
                    {"fields[actions]", "id,name" },
                    {"fields[emails]", "id,uniqueMessageId,createdBy,externalReference" },
                    {"include", "action,email" },
                    {"filter", "email.uniqueMessageId = '" + Uri.EscapeDataString(messageId) + "' AND action IS NOT NULL" }
                };
            return await api.Resources.EmailAssociations.Get(options);
        }

        // WPF's MessageBox is kept out of the methods that call these, so they run where only
        // their error branch would need WPF.
        private static void ShowMessage(string text)
        {
            MessageBox.Show(text);
        }

        private static void ShowError(string text)
        {
            MessageBox.Show(text, "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Run at the start of every SetState.
        /// </summary>
        private void CloseSubViews()
        {
            this.AssociateActionViewModel.IsOpen = false;
            this.ActionViewModel.CloseSubView();
        }

        /// <summary>
        /// When the association popup is open, setting IsOpen false then true raises a change for
        /// each value, so the bound view closes and reopens it after the move. Nothing changes when
        /// it is closed.
        /// </summary>
        public void RegionMoved()
        {
            if (associateActionViewModel.IsOpen)
            {
                this.associateActionViewModel.IsOpen = false;
                this.associateActionViewModel.IsOpen = true;
            }
            actionViewModel.RefreshSubView();
        }

        public void Authorize()
        {
            OnOpenAuthorizationForm();
        }
        public void OpenSettingsForm()
        {
            OnOpenSettings();
        }

        /// <summary>
        /// Calls GetUpdate on the VersionCheck type itself, not on the injected instance.
        /// </summary>
        public void Update()
        {
            VersionCheck.GetUpdate();
        }

        /// <summary>
        /// Undoes the constructor's subscriptions, then cleans up both children. Finally it clears
        /// the mail and drops the reference, after which only members that test mail for null can
        /// run.
        /// </summary>
        public void Cleanup()
        {
            
            AuthChangedEventManager.RemoveHandler(api, ApiAuthChanged);
            associateActionViewModel.ActionAssociated -= ActionChanged;
            actionViewModel.OpenTaskForm -= OnOpenTaskForm;
            actionViewModel.AttachmentViewModel.AddAttachment -=
                attachmentsViewModel_AddAttachment;
            versionCheck.UpdateRequired -= versionCheck_UpdateRequired;
            
            actionViewModel.Cleanup();
            associateActionViewModel.Cleanup();
            mail.ClearMail();
            mail = null;
        }
        #endregion
    }
}
