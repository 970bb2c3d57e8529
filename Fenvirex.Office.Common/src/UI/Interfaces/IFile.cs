using Fenvirex.Office.Common.Models;
using System;
using System.Threading.Tasks;

namespace Fenvirex.Office.Common.UI.Interfaces
{
    /// <summary>
    /// An open file the add-in can save locally or back to the service; IsAsFile and Type separate
    /// service-backed files from plain local ones.
    /// </summary>
    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        string FilePath { get; }
        AsFileType Type { get; }
        string OrgKey { get; }
        string TemplateId { get; }
        string DocumentId { get; }
        string ActionId { get; }
        bool IsAsFile { get; }

        bool Save();
        void SaveAs(string path, ISaveFileType saveFileType);
        Task SaveToFenvirexAsync();
        /// <summary>
        /// remotePath names the destination on the service for a new copy, unlike
        /// SaveToFenvirexAsync, which keeps the current location.
        /// </summary>
        Task SaveToFenvirexNewAsync(string remotePath);

        event EventHandler Saved;
        event EventHandler Close;
    }

    public interface ISaveFileType
    {
        string Name { get; set; }
        string Extension { get; set; }
    }
}
