/*
 * Wraps one Outlook attachment for the upload list, exposing its name, its size and whether it was
 * already uploaded. Uploaded is worked out once, in the constructor, from a per-attachment
 * property stored on the mail and keyed by the attachment's index.
 */
using Microsoft.Office.Interop.Outlook;
using System;
using System.Globalization;

namespace Fenvirex.Office.Outlook2013.UI.Action.Document
{
    public class AttachmentViewModel : ViewModelBase
    {
        private string attachmentName;
        private bool uploaded;
        private string fileSize;

        /// <summary>
        /// Copied from the attachment's Index and used to build the mail property key for this
        /// attachment.
        /// </summary>
        public int Index;

        private Microsoft.Office.Interop.Outlook.Attachment attachment;

        public string AttachmentName
        {
            get
            {
                return attachmentName;
            }
            set
            {
                if (value != attachmentName)
                {
                    attachmentName = value;
                    OnPropertyChanged("AttachmentName");
                }
            }
        }

        public bool Uploaded
        {
            get
            {
                return uploaded;
            }
            set
            {
                if (value != uploaded)
                {
                    uploaded = value;
                    OnPropertyChanged("Uploaded");
                }
            }
        }

        public string FileSize
        {
            get
            {
                return fileSize;
            }
            set
            {
                if (value != fileSize)
                {
                    fileSize = value;
                    OnPropertyChanged("FileSize");
                }
            }
        }

        public AttachmentViewModel(Microsoft.Office.Interop.Outlook.Attachment attachment, MailItem mail)
        {
            this.attachment = attachment;
            AttachmentName = attachment.FileName;
            // Integer division by 1000: a size of 2,499 gives "2", and anything under 1000 gives
            // "0".
            FileSize = (attachment.Size/1000).ToString(CultureInfo.InvariantCulture);
            Index = attachment.Index;

            // Index 3 reads the property "AttachmentIndex3LogId". Uploaded becomes true only when
            // that value parses as an int; a missing or non-numeric value leaves it false.
            var prefix = "AttachmentIndex" + Index;
            var tmpLogId = MailHelper.GetMailProperty(prefix + "LogId", mail);
            int logId;
            if (int.TryParse(tmpLogId, out logId))
            {
                Uploaded = true;
            }
        }
    }
}
