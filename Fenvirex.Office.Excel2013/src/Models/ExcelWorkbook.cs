using Fenvirex.Office.Common.Models;
using Fenvirex.Office.Common.UI.Interfaces;
using Microsoft.Office.Interop.Excel;
using System;
using System.Windows;

namespace Fenvirex.Office.Excel2013.Models
{
    /// <summary>
    /// Wraps the active workbook so the shared file model can track its name, paths and
    /// linked-system identifiers.
    /// </summary>
    public class ExcelWorkbook : OfficeFile, IFile
    {
        private Workbook workbook;

        public void SetWorkbook(Workbook workbook)
        {
            // A null workbook clears the stored details, so Name and Path never describe a
            // workbook that is no longer held.
            if (workbook != null)
            {
                SetDetails(workbook.Name, workbook.Path);
            }
            else
            {
                SetDetails(null, null);
            }

            this.workbook = workbook;
        }

        public bool Save()
        {
            try
            {
                workbook.Save();
                return true;
            }
            catch (Exception ex)
            {
                ShowSaveFailed(ex);
            }

            return false;
        }

        public void SaveAs(string path, ISaveFileType saveFileType)
        {
            // Save types other than ExcelSaveFileType are ignored without any message.
            if (saveFileType is ExcelSaveFileType excelSaveFileType)
            {
                try
                {
                    // The old paths are read before SaveAs, which moves the workbook to the new
                    // file; the details are then read from it, so FilePath names the new file.
                    var filePath = FilePath;
                    var localPath = Path;
                    workbook.SaveAs(path, excelSaveFileType.Format);
                    SetDetails(workbook.Name, workbook.Path);
                    DeleteLocalFiles(filePath, localPath);
                    OnSaved();
                }
                catch (Exception ex)
                {
                    ShowSaveFailed(ex);
                }
            }
        }

        /// <summary>
        /// The warning box of a failed save, in a method of its own so that the saves do not need
        /// the window assemblies unless a save fails.
        /// </summary>
        private static void ShowSaveFailed(Exception ex)
        {
            MessageBox.Show(
                ex.InnerException + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace,
                "Save failed", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public event EventHandler Saved;

        private void OnSaved()
        {
            Saved?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Close;
    }
}
