/*
 * Wraps one dynamically typed attachment for display, taking its display name as given and turning
 * its size into whole kilobytes.
 */
using System.Globalization;
using Fenvirex.Office.Common.UI.ViewModels;

namespace Fenvirex.Office.Outlook2013.UI.ViewModels
{
    public class AttachmentViewModel : ViewModelBase
    {
        public readonly object Attachment;
        private string attachmentName;
        private string fileSize;

        public AttachmentViewModel(dynamic attachment)
        {
            Attachment = attachment;

            AttachmentName = attachment.displayName;

            int size;

            // attachmentSize is bound to int.TryParse at run time; a value that does not parse
            // leaves FileSize null.
            if (int.TryParse(attachment.attachmentSize, out size))
            {
                // Integer division by 1000 truncates: 2500 gives "2kB" and 999 gives "0kB";
                // invariant culture keeps the digits free of locale formatting.
                FileSize = (size / 1000).ToString(CultureInfo.InvariantCulture) + "kB";
            }
        }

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
    }
}
