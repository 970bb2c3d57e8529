/*
 * Wraps a PowerPoint presentation as an office file: SetPresentation stores the presentation and
 * copies its name and folder into the shared file details, which the IFile members expose. Save
 * writes the presentation in place and returns whether that worked. SaveAs acts only for a
 * PowerPointSaveFileType: it saves under the new path and format, reads the details again, deletes
 * the earlier local files and raises Saved. AsFileClosed closes the presentation, deletes the
 * local files and raises Close. Any exception from a save is shown to the user in a warning box
 * rather than thrown.
 */
using Fenvirex.Office.Common.Models;
using Fenvirex.Office.Common.UI.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows;
using Presentation = Microsoft.Office.Interop.PowerPoint.Presentation;
using PpSaveAsFileType = Microsoft.Office.Interop.PowerPoint.PpSaveAsFileType;

namespace Fenvirex.Office.Powerpoint2013.Models
{
    public class PowerPointPresentation : OfficeFile, IFile
    {
        /// <summary>
        /// The interop presentation behind this file; it stays null until SetPresentation is given
        /// one.
        /// </summary>
        private Presentation presentation;

        /// <summary>
        /// A null presentation also sets the name and path to null.
        /// </summary>
        public void SetPresentation(Presentation presentation)
        {
            if (presentation != null)
            {
                SetDetails(presentation.Name, presentation.Path);
            }
            else
            {
                SetDetails(null, null);
            }

            this.presentation = presentation;
        }

        public void AsFileClosed()
        {
            // These are taken before the close, so the files of the open presentation are the ones
            // deleted.
            var filePath = FilePath;
            var localPath = Path;
            if (presentation != null)
            {
                presentation.Close();
            }

            DeleteLocalFiles(filePath, localPath);
            OnClose();
        }

        public bool Save()
        {
            try
            {
                presentation.Save();
                return true;
            }
            catch (Exception ex)
            {
                ShowSaveFailed(ex);
            }

            return false;
        }

        /// <summary>
        /// Any other ISaveFileType is ignored, so nothing is saved and Saved is not raised.
        /// </summary>
        public void SaveAs(string path, ISaveFileType saveFileType)
        {
            if (saveFileType is PowerPointSaveFileType powerPointSaveFileType)
            {
                SavePresentation(path, powerPointSaveFileType.Format);
            }
        }

        private void SavePresentation(string path, PpSaveAsFileType format)
        {
            try
            {
                // The paths are read before SaveAs, because saving under a new path can change what
                // they report.
                var filePath = FilePath;
                var localPath = Path;
                // msoFalse is the EmbedTrueTypeFonts argument, so fonts are not embedded in the
                // saved file.
                presentation.SaveAs(path, format, Microsoft.Office.Core.MsoTriState.msoFalse);
                // The details are read again, so FilePath names the new file the upload sends.
                SetDetails(presentation.Name, presentation.Path);
                DeleteLocalFiles(filePath, localPath);
                OnSaved();
            }
            catch (Exception ex)
            {
                ShowSaveFailed(ex);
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

        private void OnClose()
        {
            Close?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// These explicit IFile members forward to the members of the same name.
        /// </summary>
        string IFile.Name => Name;

        string IFile.Path => Path;

        string IFile.FilePath => FilePath;


        AsFileType IFile.Type => Type;

        string IFile.OrgKey => OrgKey;

        string IFile.TemplateId => TemplateId;

        string IFile.DocumentId => DocumentId;

        string IFile.ActionId => ActionId;

        bool IFile.IsAsFile => IsAsFile;

       Task IFile.SaveToFenvirexAsync() => SaveToFenvirexAsync();

       Task IFile.SaveToFenvirexNewAsync(string remotePath) => SaveToFenvirexNewAsync(remotePath);
    }
}
