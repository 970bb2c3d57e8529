using Fenvirex.Office.Common.UI.Interfaces;
using Microsoft.Office.Interop.Excel;

namespace Fenvirex.Office.Excel2013.Models
{
    /// <summary>
    /// Pairs a display name and extension with the Excel format handed to SaveAs.
    /// </summary>
    public class ExcelSaveFileType : ISaveFileType
    {
        public string Name { get; set; }
        public string Extension { get; set; }
        public XlFileFormat Format;
    }
}
