/*
 * Stores typed objects as JSON files in one folder, one file per fileName. GetSettings reads a
 * file and deserialises it with fastJSON. It returns default(T) when the folder or file is
 * missing, and also when parsing throws, in which case the exception is logged. SaveSettings
 * creates the folder if needed and overwrites the file. It returns true on success, or false after
 * logging any exception.
 */
using Fenvirex.Office.Common.Helpers;
using fastJSON;
using System;
using System.IO;

namespace Fenvirex.Office.Common.Api
{
    public class Settings
    {
        private string folderPath;

        public Settings(string folderPath)
        {
            this.folderPath = folderPath;
        }

        public T GetSettings<T>(string fileName)
        {
            // folderPath must end with a separator, because the file name is appended by plain
            // concatenation; the factory builds it with a trailing backslash.
            string filePath = this.folderPath + fileName;

            if (Directory.Exists(this.folderPath) && File.Exists(filePath))
            {
                try
                {
                    return JSON.ToObject<T>(File.ReadAllText(filePath));
                }
                catch (Exception ex)
                {
                    ErrorHelper.LogException(ex, "Settings: Error parsing settings from json");
                }
            }
            return default(T);
        }

        public bool SaveSettings<T>(string fileName, T data)
        {
            try
            {
                if (!Directory.Exists(this.folderPath))
                {
                    Directory.CreateDirectory(this.folderPath);
                }

                // WriteAllText replaces any existing file with the same name, so the most recent
                // save wins.
                File.WriteAllText(this.folderPath + fileName, JSON.ToJSON(data));
                return true;
            }
            catch (Exception ex)
            {
                ErrorHelper.LogException(ex, "Settings: Error saving settings to file");
            }

            return false;
        }
    }
}
