/*
 * Holds the home-panel state for the action linked to one Outlook mail: type name, alias, current
 * step, upload and pending flags, and whether input is enabled. SetDetails fills most of it from
 * properties stored on the mail and from the configuration, while the step name and input flag are
 * set from outside through the public setters. UnlinkAction removes the mail's stored properties
 * and then raises ActionUnlinked so the owning view model can react. SetDetails must run before
 * UnlinkAction, because the mail field is only assigned there.
 */
using Fenvirex.Api;
using Microsoft.Office.Interop.Outlook;
using System;

namespace Fenvirex.Office.Outlook2013.UI.Action
{
    public class ActionDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised after the mail's properties have been removed, so subscribers see the mail
        /// already unlinked.
        /// </summary>
        public delegate void ActionUnlinkedEventHandler();
        public event ActionUnlinkedEventHandler ActionUnlinked;

        private string actionTypeName;
        private string actionAlias;
        private string currentStepName;
        private bool emailUploaded;
        private bool pending;
        private bool uploadingEmail;
        /// <summary>
        /// SetDetails sets this to false. ActionViewModel sets it back to true once its server
        /// fetch for the same mail has finished.
        /// </summary>
        private bool inputEnabled;

        private FenvirexApiClient api;
        private MailItem mail;
        private Configuration config;

        public string ActionTypeName
        {
            get
            {
                return actionTypeName;
            }
            set
            {
                // Each setter raises PropertyChanged only when the value actually differs, so
                // assigning the same value again causes no binding update.
                if (value != actionTypeName)
                {
                    actionTypeName = value;
                    OnPropertyChanged("ActionTypeName");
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

        public string CurrentStepName
        {
            get
            {
                return currentStepName;
            }
            set
            {
                if (value != currentStepName)
                {
                    currentStepName = value;
                    OnPropertyChanged("CurrentStepName");
                }
            }
        }

        public bool EmailUploaded
        {
            get
            {
                return emailUploaded;
            }
            set
            {
                if (value != emailUploaded)
                {
                    emailUploaded = value;
                    OnPropertyChanged("EmailUploaded");
                }
            }
        }

        public bool Pending
        {
            get
            {
                return pending;
            }
            set
            {
                if (value != pending)
                {
                    pending = value;
                    OnPropertyChanged("Pending");
                }
            }
        }

        public bool UploadingEmail
        {
            get
            {
                return uploadingEmail;
            }
            set
            {
                if (value != uploadingEmail)
                {
                    uploadingEmail = value;
                    OnPropertyChanged("UploadingEmail");
                }
            }
        }

        public bool InputEnabled
        {
            get
            {
                return inputEnabled;
            }
            set
            {
                if (value != inputEnabled)
                {
                    inputEnabled = value;
                    OnPropertyChanged("InputEnabled");
                }
            }
        }

        /// <summary>
        /// The mail is not known yet; it arrives later through SetDetails.
        /// </summary>
        public ActionDetailViewModel(FenvirexApiClient api, Configuration config)
        {
            this.api = api;
            this.config = config;
        }

        /// <summary>
        /// Input stays disabled from here until the server fetch in ActionViewModel completes.
        /// </summary>
        public void SetDetails(MailItem mail)
        {
            this.mail = mail;

            InputEnabled = false;
            EmailUploaded = MailHelper.IsEmailUploaded(mail);
            // EmailUploaded is assigned first because Pending reads it. An assigned action whose
            // email is not uploaded gives Pending true; once the email is uploaded, Pending
            // becomes false.
            Pending = MailHelper.IsActionAssigned(mail) && !EmailUploaded;

            // This is the name stored on the mail. ActionViewModel overwrites it with the server
            // value when its fetch succeeds.
            ActionTypeName = MailHelper.GetMailProperty("ActionTypeName", mail);
            ActionAlias = config.ActionAlias;
        }

        /// <summary>
        /// Only the step name is reset. Every other field keeps its value until the next SetDetails
        /// call.
        /// </summary>
        public void ClearDetails()
        {
            CurrentStepName = null;
        }

        /// <summary>
        /// Uses the mail from the last SetDetails call and raises the event only after the
        /// properties are gone.
        /// </summary>
        public void UnlinkAction()
        {
            MailHelper.RemoveMailProperties(mail);
            OnActionUnlinked();
        }

        /// <summary>
        /// With no subscribers, the event is skipped.
        /// </summary>
        private void OnActionUnlinked()
        {
            if (ActionUnlinked != null)
            {
                ActionUnlinked();
            }
        }
    }
}
