using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Interfaces;
using System;
using System.Diagnostics;
using System.IO;

namespace Fenvirex.Api.Rest.Windows.Desktop
{
    /// <summary>
    /// Keeps one ApiToken as JSON in folderPath + fileName; folderPath must end with a separator
    /// since paths are joined by concatenation.
    /// </summary>
    public class TokenStore : ITokenStore
    {
        private string folderPath;
        private string fileName;

        /// <summary>
        /// Each get reads the file again and each set writes it; failures are logged, so a get may
        /// return null.
        /// </summary>
        public ApiToken Token { get { return GetToken(); } set { SaveToken(value); } }

        private string lockFileName = "tokenLock";

        public TokenStore(string folderPath, string fileName)
        {
            this.folderPath = folderPath;
            this.fileName = fileName;
        }

        /// <summary>
        /// Creates a file on the system that can be used as a lock
        /// When the file exists then it should be assumed a lock exists
        /// </summary>
        /// <returns>true|false indicating lock has been created</returns>
        public bool CreateLock()
        {
            Log("TokenStore.CreateLock");

            try
            {
                // The lock sits beside the token file in the same folder.
                var lockPath = folderPath + lockFileName;

                // Attempt to create the directory incase the directory does not exist
                try
                {
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }

                    // Attempt create the lock file
                    new FileStream(lockPath, FileMode.CreateNew).Close();

                    // If CreateNew file stream succeeds, then we have succeeded in creating the lock.
                    return true;
                }
                catch (IOException exception)
                {
                    LogException(exception, "Error creating lock file");

                    // Also reached when the file exists only for a moment or on other IO errors,
                    // in which case no lock is taken.
                    var lockfile = new FileInfo(lockPath);
                    if (lockfile.Exists)
                    {
                        //if the lock files created time is more than 60 seconds ago, then the lock is stale and can be ignored
                        if (DateTime.Compare(DateTime.Now.AddSeconds(-60), lockfile.CreationTime) > 0)
                        {
                            Log("Ignoring expired lock file");
                            return true;
                        }
                    }

                    Log("Unable to create lock file, already exists");
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "Error locking token");
            }

            return false;
        }

        /// <summary>
        /// Releases the lock file, unlocking the store
        /// </summary>
        /// <returns>true|false indicating lock has been released</returns>
        public bool ReleaseLock()
        {
            Log("TokenStore.ReleaseLock");
            try
            {
                // A missing folder means no lock file, so release counts as successful;
                // File.Delete on a missing file does not throw.
                if (Directory.Exists(folderPath))
                {
                    File.Delete(folderPath + lockFileName);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogException(ex, "Unable to delete lock file");
            }

            return false;
        }

        /// <summary>
        /// Gets the ApiToken from json file
        /// </summary>
        /// <returns>ApiToken</returns>
        private ApiToken GetToken()
        {
            string filePath = folderPath + fileName;
            // Missing file gives null, same as unreadable or unparsable JSON.
            if (Directory.Exists(folderPath) && File.Exists(filePath))
            {
                try
                {
                    return fastJSON.JSON.ToObject<ApiToken>(File.ReadAllText(filePath));
                }
                catch(Exception ex)
                {
                    LogException(ex, "TokenStore: Error parsing token from json");
                }
            }
            return null;
        }

        /// <summary>
        /// Saves ApiToken object as json file
        /// </summary>
        /// <param name="token">ApiToken</param>
        private void SaveToken(ApiToken token)
        {
            try
            {
                if (!Directory.Exists(folderPath))
                {
                    // The folder may not exist yet on first save.
                    Directory.CreateDirectory(folderPath);
                }
                // Overwrites any earlier token in full.
                File.WriteAllText(folderPath + fileName, fastJSON.JSON.ToJSON(token));
            }
            catch (Exception ex)
            {
                LogException(ex, "TokenStore: Error saving token to file");
            }

        }

        private static void Log(string message)
        {
            Trace.WriteLine(DateTime.Now + " | " + message);
        }

        /// <summary>
        /// Writes each field on its own trace line, timestamped, one level of inner exception only.
        /// </summary>
        private static void LogException(Exception ex, string message)
        {
            Log(message);

            if (ex != null)
            {
                Log("Exception.Message: " + ex.Message);
                Log("Exception.StackTrace: " + ex.StackTrace);
                Log("Exception.Source: " + ex.Source);
                Log("Exception.HResult: " + ex.HResult);

                if (ex.InnerException != null)
                {
                    Log("InnerException.Message:" + ex.InnerException.Message);
                    Log("InnerException.StackTrace:" + ex.InnerException.StackTrace);
                    Log("InnerException.Source:" + ex.InnerException.Source);
                    Log("InnerException.HResult:" + ex.InnerException.HResult);
                }
            }
            else
            {
                Log("Exception is null");
            }
        }
    }
}
