/*
 * Tracks the upload of one mail item to an action and supplies the text that describes it. The
 * constructor builds Description from the sent date and subject, then builds FullDescription from
 * the recipients, the sender and that Description. Upload sends the mail only if it has been sent,
 * records the outcome in Success, Failed and Status, and returns Success. Retry clears Status,
 * Cancelled and Failed before uploading again. Each status flag is a bindable property that raises
 * a change only when its value actually differs.
 */
using System;
using System.Threading.Tasks;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.UI.ViewModels;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Outlook2013.Helpers;

namespace Fenvirex.Office.Outlook2013.UI.ViewModels
{
    public class UploadEmailViewModel : ViewModelBase
    {
        private bool uploading;
        private bool success;
        private bool failed;
        private bool cancelled;
        private bool draft;
        private string status;
        private string fullDescription;
        private string description;

        private FenvirexApi api;
        /// <summary>
        /// Both action values are given at construction and passed unchanged to every upload
        /// attempt.
        /// </summary>
        private readonly string actionId;
        private readonly string actionName;

        public bool Uploading
        {
            get { return uploading; }
            set
            {
                if (value != uploading)
                {
                    uploading = value;
                    OnPropertyChanged("Uploading");
                }
            }
        }

        public bool Success
        {
            get { return success; }
            set
            {
                if (value != success)
                {
                    success = value;
                    OnPropertyChanged("Success");
                }
            }
        }

        public bool Failed
        {
            get { return failed; }
            set
            {
                if (value != failed)
                {
                    failed = value;
                    OnPropertyChanged("Failed");
                }
            }
        }
        public bool Cancelled
        {
            get { return cancelled; }
            set
            {
                if (value != cancelled)
                {
                    cancelled = value;
                    OnPropertyChanged("Cancelled");
                }
            }
        }

        public bool Draft
        {
            get { return draft; }
            set
            {
                if (value != draft)
                {
                    draft = value;
                    OnPropertyChanged("Draft");
                }
            }
        }
        
        
        public string Status
        {
            get { return status; }
            set
            {
                if (value != status)
                {
                    status = value;
                    OnPropertyChanged("Status");
                }
            }
        }

        public string FullDescription
        {
            get { return fullDescription; }
            set
            {
                if (value != fullDescription)
                {
                    fullDescription = value;
                    OnPropertyChanged("FullDescription");
                }
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                if (value != description)
                {
                    description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        private MailWrapper mail { get; set; }

        internal UploadEmailViewModel(FenvirexApi api, MailWrapper mail, string actionId, string actionName)
        {
            this.api = api;
            this.mail = mail;
            this.actionId = actionId;
            this.actionName = actionName;

            var date = mail.SentOn;
            string shortDate;
            // No date is shown for an unsent mail or for a sent date in a later year than now;
            // only the year is compared, so a date later in the current year is still shown.
            if (mail.Sent == false || date.Year > DateTime.Now.Year)
            {
                shortDate = "";
            }
            else
            {
                // The sent time is converted to UTC and written in the "u" sortable format before
                // DateHelper formats it for display.
                shortDate = DateHelper.FormatDateTime(TimeZoneInfo.ConvertTimeToUtc(mail.SentOn).ToString("u"));
            }

            var from = mail.GetSenderSmtpAddress();
            var to = mail.GetToEmailList();
            var subject = mail.Subject;

            // Both start empty so the += steps below never begin from null.
            FullDescription = "";
            Description = "";

            // Example: a shown date d with subject "Report" gives "d | Report". With no date the
            // description is the subject alone, and a null subject adds nothing.
            if (String.IsNullOrEmpty(shortDate) == false)
            {
                Description += shortDate;

                if (String.IsNullOrEmpty(subject) == false)
                {
                    Description += " | " + subject;
                }
            }
            else
            {
                Description += subject;
            }

            if (String.IsNullOrEmpty(to) == false)
            {
                FullDescription += "To: " + to;
            }

            if (String.IsNullOrEmpty(from) == false)
            {
                // "From:" goes on its own line after any "To:" line.
                FullDescription += (String.IsNullOrEmpty(FullDescription) ? "" : Environment.NewLine) + "From: " + from;
            }

            // Example: with both addresses FullDescription becomes "To: a", a line break, "From:
            // b", a line break, then Description; with neither address it is Description alone.
            if (String.IsNullOrEmpty(FullDescription) == false)
            {
                FullDescription += Environment.NewLine;
            }
            
            FullDescription += Description;

        }

        public async Task Retry()
        {
            // Success is not cleared here, so a value from an earlier attempt stays until the new
            // attempt sets it.
            Status = "";
            
            Cancelled = false;
            Failed = false;
            await Upload();
        }


        public async Task<bool> Upload()
        {
            // Uploading goes back to false both after the normal path and after a caught
            // exception.
            Uploading = true;
            Status = "Uploading";
            try
            {
                // An unsent mail is not uploaded, and Success and Failed keep their previous
                // values, so the method returns whatever Success held before.
                if (mail.Sent)
                {
                    // A false return is handled like a thrown exception, setting Failed and a
                    // "Failed" status, except that nothing is logged.
                    bool uploaded = await mail.UploadEmailAsync(actionId, actionName, api, false, false);
                    if (uploaded)
                    {
                        Success = true;
                        Status = "Success";
                    }
                    else
                    {
                        Success = false;
                        Status = "Failed";
                        Failed = true;
                    }
                    
                }
                else
                {
                    //Let the user know this email is a draft
                    Status = "Draft";
                }
                
            }
            catch (Exception e)
            {
                ErrorHelper.LogException(e, "Error uploading email");
                Success = false;
                Failed = true;
                Status = "Failed";
            }
            Uploading = false;
            // Success is cleared by a failed upload, so this returns the latest upload's result.
            return Success;
        }
    }
}
