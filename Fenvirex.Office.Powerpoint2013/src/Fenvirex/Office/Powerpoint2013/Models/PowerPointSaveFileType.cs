/*
 * Pairs a name and extension with the PowerPoint format that SaveAs passes on when it saves.
 */
using Fenvirex.Office.Common.UI.Interfaces;
using Microsoft.Office.Interop.PowerPoint;

namespace Fenvirex.Office.Powerpoint2013.Models
{
    public class PowerPointSaveFileType : ISaveFileType
    {
        public string Name { get; set; }
        public string Extension { get; set; }
        public PpSaveAsFileType Format;
    }
}
