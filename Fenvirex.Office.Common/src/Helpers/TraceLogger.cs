/*
 * Writes Trace output to a timestamped file in a per-version folder under the application data log
 * path, and packs the logs into a zip archive on request. The constructor builds the paths and
 * attaches a TextWriterTraceListener. ZipLogs closes that listener and clears every Trace listener
 * so the log files are released, zips either the whole log folder or only recent files copied into
 * a temporary folder, and then attaches a new listener. SaveLogs zips the last seven days, offers
 * the archive through a save dialog and then deletes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using FenvirexCommon = Fenvirex.Office.Common.Helpers;

namespace Fenvirex.Office.Common.Helpers
{
    /// <summary>
    /// A wrapper for trace logging.
    /// All logs sit in %AppData%\Fenvirex\Office\Logs\, in a folder per version.
    /// </summary>
    public class TraceLogger
    {
        #region Private Members

        /// <summary>
        /// Replaced on each AddTraceListener call; ZipLogs closes the current one before packing.
        /// </summary>
        private TextWriterTraceListener listener;
        private readonly string logDirectoryPath;
        private readonly string archivePath;
        private readonly string filePrefix;
        #endregion

        #region Constructors

        /// <summary>
        /// Log file will always have a DateTime.Now suffix.
        /// </summary>
        /// <param name="filePrefix"></param>
        public TraceLogger(string filePrefix = "")
        {
            logDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Constants.LogPath;
            archivePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Constants.TempFolderPath;

            if (!string.IsNullOrEmpty(filePrefix))
            {
                // With an empty or null prefix the field stays null, and concatenating null in
                // AddTraceListener adds nothing to the file name.
                this.filePrefix = filePrefix + '-';
            }
            AddTraceListener();
        }

        #endregion

        #region Public
        public string ZipLogs(int daysPrevious = 0)
        {
            ErrorHelper.LogMessage("TraceLogger.ZipLogs");
            // The timestamp parts are joined without zero padding, so month 1 day 12 and month 11
            // day 2 both give 112.
            string zipPath = archivePath + "asLogs" + DateTime.Now.Year + DateTime.Now.Month + DateTime.Now.Day +
                             DateTime.Now.Hour + DateTime.Now.Minute + DateTime.Now.Second + Constants.LogFileArchiveExt;
            if (!Directory.Exists(archivePath))
                Directory.CreateDirectory(archivePath);
            if (!Directory.Exists(logDirectoryPath))
                Directory.CreateDirectory(logDirectoryPath);

            // Closing releases the open log file so it can be read into the zip; Clear also
            // removes any other listener.
            listener.Close();
            Trace.Listeners.Clear();
            try
            {
                // Zero packs every file and subfolder; any other value packs only files last
                // written on or after today minus that many days.
                if (daysPrevious == 0)
                {
                    ZipFile.CreateFromDirectory(logDirectoryPath, zipPath);
                }
                else
                {
                    string tempTracePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Constants.TempLogZipPath;

                    if (Directory.Exists(tempTracePath))
                        Directory.Delete(tempTracePath, true);

                    Directory.CreateDirectory(tempTracePath);

                    DirectoryInfo logDirectory = new DirectoryInfo(logDirectoryPath);
                    CopyFiles(logDirectory, tempTracePath, daysPrevious);

                    // Only one level of subfolders is copied; CopyFiles takes files alone, so
                    // deeper folders are left out.
                    foreach (DirectoryInfo logSubfolder in logDirectory.GetDirectories())
                    {
                        // The trailing backslash matters because CopyFiles appends the file name
                        // straight onto the destination path.
                        var tempSubfolder = Directory.CreateDirectory(Path.Combine(tempTracePath, logSubfolder.Name + @"\"));
                        CopyFiles(logSubfolder, tempSubfolder.FullName, daysPrevious);
                    }

                    ZipFile.CreateFromDirectory(tempTracePath, zipPath);

                    Directory.Delete(tempTracePath, true);
                }
            }
            finally
            {
                // Logging resumes in a new file with a fresh timestamp, not the one closed above,
                // also when packing failed.
                AddTraceListener();
            }

            return zipPath;
        }

        #endregion

        #region Private Methods

        private void CopyFiles(DirectoryInfo origin, string destDirPath, int daysPrevious)
        {
            foreach (FileInfo fileInfo in origin.GetFiles())
            {
                // With daysPrevious 7, files dated today and the seven days before it pass, eight
                // calendar days in all.
                if (DateTime.Compare(fileInfo.LastWriteTime.Date, DateTime.Today.AddDays(-daysPrevious)) >= 0)
                    File.Copy(fileInfo.FullName, destDirPath + fileInfo.Name, true);
            }
        }

        private void AddTraceListener()
        {
            string logFilePath = logDirectoryPath + Constants.VersionPath + filePrefix + DateTime.Now.Year +
                                 DateTime.Now.Month + DateTime.Now.Day +
                                 DateTime.Now.Hour + DateTime.Now.Minute + DateTime.Now.Second + Constants.LogFileName;
            if (!Directory.Exists(logDirectoryPath))
                Directory.CreateDirectory(logDirectoryPath);

            if (!Directory.Exists(logDirectoryPath + Constants.VersionPath))
                Directory.CreateDirectory(logDirectoryPath + Constants.VersionPath);
            // Each call opens a new file, since the name carries the current time to the second.
            listener = new TextWriterTraceListener(logFilePath);

            // AutoFlush writes each message through at once, so the file is complete when ZipLogs
            // closes it.
            Trace.AutoFlush = true;
            Trace.Listeners.Add(listener);
        }

        #endregion
        public void SaveLogs()
        {
            ErrorHelper.LogMessage("TraceLogger.SaveLogs");
            try
            {
                var path = ZipLogs(7);
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                // The dialog proposes the archive's own file name as the default.
                saveFileDialog.FileName = path.Split('\\').LastOrDefault();
                if (saveFileDialog.ShowDialog() == true)
                {
                    File.Copy(path, saveFileDialog.FileName, true);
                }
                // The temporary archive is removed whether or not the user saved a copy.
                File.Delete(path);
            }
            catch (Exception exception)
            {
                // Any failure while zipping, copying or deleting ends here and is reported to the
                // user in a message box.
                ErrorHelper.LogException(exception, "Error saving log files");
                System.Windows.Forms.MessageBox.Show("Error saving log files");
            }
        }
    }
}
