/*
 * Holds one folder entry for a document explorer view, built from a dynamic folder object and an
 * action id. Name, date and contents raise change notifications only when the assigned value
 * differs, while ids are set once at construction.
 */
using System.Collections.Generic;
using Fenvirex.Office.Common.UI.Interfaces;

namespace Fenvirex.Office.Common.UI.ViewModels
{
    public class DocumentFolderViewModel : ViewModelBase, IDocumentExplorerItem
    {
        private string folderName;

        private string dateModified;
        
        public string FolderName
        {
            get { return folderName; }
            set
            {
                // String inequality compares text, so assigning identical text raises no
                // notification.
                if (value != folderName)
                {
                    folderName = value;
                    OnPropertyChanged("FolderName");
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

        public string ActionId { get; private set; }
        public string FolderId { get; private set; }
        public string DocumentId { get; private set; }
        public string ParentId { get; private set; }
        public bool LoadingContents { get; private set; }

        private List<IDocumentExplorerItem> contents;
        public List<IDocumentExplorerItem> Contents
        {
            get { return contents; }
            set
            {
                // List inequality compares references, so items added to the same list raise no
                // notification.
                if (value != contents)
                {
                    contents = value;
                    OnPropertyChanged("Contents");
                }
            }
        }

        public IDocumentExplorerItem Parent { get; set; }

        public DocumentFolderViewModel(dynamic documentFolder, string actionId)
        {
            // The null check gives a folder without a parent link a null ParentId instead of
            // calling ToString on null.
            ParentId = documentFolder.links.parentFolder == null ? null : documentFolder.links.parentFolder.ToString();
            FolderName = documentFolder.name;
            ActionId = actionId;
            FolderId = documentFolder.id.ToString();
            // Contents starts empty, not null; DocumentId and LoadingContents stay null and false
            // here.
            Contents = new List<IDocumentExplorerItem>();
        }
    }
}
