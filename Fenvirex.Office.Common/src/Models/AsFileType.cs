/*
 * The kinds a file can be for IFile.Type: a document, a template, or neither.
 */
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.UI.Interfaces;
using System.IO.Compression;
using System.Windows;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.UI.ViewModels;

namespace Fenvirex.Office.Common.Models
{
    public enum AsFileType
    {
        Document,
        Template,
        None
    }
}
