/*
 * Shared constants for defaults, version and update information, local folder paths, log file
 * naming and support contact.
 */
namespace Fenvirex.Office.Common
{
    public static class Constants
    {
        public const string DefaultActionAlias = "Action";
        public const string DefaultDateFormatLong = "";
        public const string DefaultDateFormatShort = "";
        public const string RootFolderName = "Root";

        public const string UserAgentBase = "Fenvirex.Office";
        /// <summary>
        /// Version, VersionText and VersionPath repeat the same number and must be changed
        /// together.
        /// </summary>
        public const string Version = "2.0.9.7";
        public const string VersionText = "Fenvirex 2.0.9.7";
        public const string UpdateDownloadUrl = "http://www.vendor.example/officeplugin";
        public const string VersionUrl = "http://resources.vendor.example/addin/outlook/2013/versionInfo.json";
        public const string VersionPath = @"2.0.9.7\";
        /// <summary>
        /// These folder paths start and end with a backslash because callers append them to a base
        /// folder. GetFileAsync, for example, puts TempFolderPath after the application data folder
        /// and then adds the file name.
        /// </summary>
        public const string DocumentPath = @"\Fenvirex\Office\Documents\";
        public const string LogPath = @"\Fenvirex\Office\Logs\";
        public const string TempFolderPath = @"\Fenvirex\Office\Temp\";
        public const string TempLogZipPath = @"\Fenvirex\Office\Temp\LogTemp\";
        public const string LogFileName = ".txt";
        public const string LogFileArchiveExt = ".zip";
        public const string SupportEmail = "support@vendor.example;";
    }
}
