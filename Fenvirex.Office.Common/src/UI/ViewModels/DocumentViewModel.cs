/*
 * Wraps one dynamically typed document record as a bindable item for a document explorer. The
 * constructor copies the identifiers first, outside any error handling, so failures there reach
 * the caller. It then fills the display fields inside a try block, where a failure is only logged
 * and the object is still built. Each display property raises a change notification only when its
 * value actually changes.
 */
using System;
using System.Collections.Generic;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.UI.Interfaces;

namespace Fenvirex.Office.Common.UI.ViewModels
{
    public class DocumentViewModel : ViewModelBase, IDocumentExplorerItem
    {
        public string DocumentName
        {
            get { return documentName; }
            private set
            {
                // Strings compare by value, so assigning an equal string raises no notification.
                if (value != documentName)
                {
                    documentName = value;
                    OnPropertyChanged("DocumentName");
                }
            }
        }

        public string Status
        {
            get { return status; }
            private set
            {
                if (value != status)
                {
                    status = value;
                    OnPropertyChanged("Status");
                }
            }
        }

        public string DateModified
        {
            get { return dateModified; }
            set
            {
                if (value != dateModified)
                {
                    dateModified = value;
                    OnPropertyChanged("DateModified");
                }
            }
        }

        public string Size
        {
            get { return size; }
            set
            {
                if (value != size)
                {
                    size = value;
                    OnPropertyChanged("Size");
                }
            }
        }

        public string ActionId { get; private set; }
        public string FolderId { get; private set; }
        public string DocumentId { get; private set; }
        public string File { get; private set; }

        public bool LoadingContents { get; private set; }
        public List<IDocumentExplorerItem> Contents { get; private set; }
        public string SharepointUrl;

        private string documentName;
        private string status;
        private string dateModified;
        private string size;

        public string ModifiedTimestamp;

        public IDocumentExplorerItem Parent { get; set; }

        public DocumentViewModel(dynamic document, string actionId)
        {
            ActionId = actionId;
            // A null links.folder gives a null FolderId, but a null links itself throws out of the
            // constructor.
            FolderId = document.links.folder != null ? document.links.folder.ToString() : null;
            DocumentId = document.id.ToString();
            File = document.file;
            ModifiedTimestamp = document.modifiedTimestamp;
            // Steps run in order and a throw skips the rest: a failing date format leaves
            // DateModified, Status and Size null while DocumentName and SharepointUrl stay set.
            try
            {
                // Name "report" plus extension ".docx" gives "report.docx".
                DocumentName = document.name + document.extension;
                SharepointUrl = document.sharepointUrl;
                // Only this formatted copy feeds the display; ModifiedTimestamp keeps the raw
                // value.
                DateModified = DateHelper.FormatDateTime(document.modifiedTimestamp);
                Status = document.status;
                Size = document.fileSize.ToString();
            }
            catch (Exception ex)
            {
                ErrorHelper.LogException(ex, "DocumentViewModel");
            }
        }
    }
}
