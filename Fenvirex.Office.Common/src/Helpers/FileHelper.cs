/*
 * Manages files under the roaming application-data folder. It writes temp files, deletes files and
 * folders, and prunes old logs and temp files. Delete failures are logged, not thrown. CleanFiles
 * sweeps logs and then temp files, and each sweep goes through ClearDirectory, which removes
 * subfolders and files last written before a day cutoff. Paths are built by plain string
 * concatenation, so any separator must come from the Constants values or from fileName.
 */
using System;
using System.Linq;
using System.IO;

namespace Fenvirex.Office.Common.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// Any existing file of the same name is overwritten. The full path is returned.
        /// </summary>
        public static string CreateTempFile(string fileName, string content) {

            string location = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Constants.TempFolderPath;
            if (!Directory.Exists(location))
            {
                Directory.CreateDirectory(location);
            }

            string path = location + fileName;
            File.WriteAllText(path, content);

            return path;
        }

        /// <summary>
        /// File.Delete does not fail on a missing file. Other failures, such as a locked file, are
        /// logged and swallowed, so the caller gets no signal that the file remains.
        /// </summary>
        public static void DeleteFile(string path) {
            try
            {
                File.Delete(path);
            }
            catch (Exception ex)
            {
                ErrorHelper.LogException(ex, "FileHelper.DeleteFile error deleting file");
            }
        }

        /// <summary>
        /// recursive defaults to true, so the folder's contents are removed with it.
        /// </summary>
        public static void DeleteFolder(string path, bool recursive = true)
        {
            try
            {
                Directory.Delete(path, recursive);
            }
            catch (Exception ex)
            {
                ErrorHelper.LogException(ex, "FileHelper.DeleteFolder error deleting folder");
            }
        }

        public static void CleanFiles()
        {
            ClearLogs();
            ClearTempFiles();
        }

        private static void ClearLogs()
        {
            ErrorHelper.LogMessage("FileHelper.ClearLogs");
            // Logs are kept for 60 days. Temp files are kept for 7 days.
            ClearDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Constants.LogPath, 60, true);
        }

        private static void ClearTempFiles()
        {
            ErrorHelper.LogMessage("FileHelper.ClearTempFiles");
            ClearDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Constants.TempFolderPath, 7, true);
        }

        /// <summary>
        /// When numDays is 0, every file is deleted, but subfolders still use a cutoff of today, so
        /// only those last written before today go.
        /// </summary>
        private static void ClearDirectory(string path, int numDays = 0, bool recursive = false)
        {
            if (Directory.Exists(path))
            {
                ClearDirectory(new DirectoryInfo(path), numDays, recursive);
            }
            else
            {
                ErrorHelper.LogMessage("FileHelper.ClearDirectory directory does not exist");
            }
        }

        private static void ClearDirectory(DirectoryInfo dir, int numDays = 0, bool recursive = false)
        {
            // delete child folders last written before the cutoff day
            foreach (DirectoryInfo subfolder in dir.GetDirectories())
            {
                // The comparison is strict. With numDays 7, a folder last written 8 days ago is
                // deleted whole, including any newer files inside it. A folder written exactly 7
                // days ago is kept.
                if (DateTime.Compare(subfolder.LastWriteTime.Date, DateTime.Today.AddDays(-numDays)) < 0)
                {
                    try
                    {
                        subfolder.Delete(true);
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.LogException(ex, "Failed to delete directory: " + subfolder.FullName);
                    }
                }
            }

            // Recursive enumeration reaches old files inside the subfolders that were kept. Those
            // folders remain even if they end up empty.
            SearchOption searchOption = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            // Each file that fails to delete is logged, and the loop carries on with the rest.
            foreach (FileInfo file in dir.EnumerateFiles("*", searchOption).Where(f => numDays == 0 || DateTime.Compare(f.LastWriteTime.Date, DateTime.Today.AddDays(-numDays)) < 0))
            {
                try
                {
                    file.Delete();
                }
                catch (Exception ex)
                {
                    ErrorHelper.LogException(ex, "Failed to delete file: " + file.FullName);
                }
            }
        }
    }
}
