/*
 * A node in an explorer tree. It exposes action, folder and document ids, its child Contents, a
 * loading flag and a settable Parent link.
 */
using System.Collections.Generic;

namespace Fenvirex.Office.Common.UI.Interfaces
{
    public interface IDocumentExplorerItem
    {        
        string ActionId { get; }
        string FolderId { get; }
        string DocumentId { get; }

        bool LoadingContents { get; }
        List<IDocumentExplorerItem> Contents { get; }

        IDocumentExplorerItem Parent { get; set; }
    }
}
