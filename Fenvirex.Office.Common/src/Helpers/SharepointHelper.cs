/*
 * Downloads documents from a URL into a per-organisation folder under the user's roaming
 * application data, keeps a JSON sidecar beside each one, uploads edited files back, and clears
 * cached downloads. DownloadDocumentAsync fetches through GetFileAsync, then BuildPath turns the
 * URL segments into a folder (BuildDocumentFolderPath), adds a timestamped subfolder and a cleaned
 * file name (BuildFilePath), and CreateMetadataFile records the source URL and creation time.
 * SaveToFenvirexAsync(path) reads that sidecar to learn where to PUT the file and rewrites it
 * after success. RemoveExpiredFiles walks the same folder layout to delete downloads. Failures
 * mostly become message boxes or logged exceptions with null or false returns, but invalid
 * document paths throw ArgumentException.
 */
using Fenvirex.Office.Common.UI.Interfaces;
using fastJSON;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Fenvirex.Office.Common.Helpers
{
    public static class SharepointHelper
    {
        /// <summary>
        /// Suffix appended to the full document path, so "report.docx" gets the sidecar
        /// "report.docx.asmeta" in the same folder; RemoveExpiredFiles strips it again to find the
        /// document.
        /// </summary>
        private static readonly string metaExtension = ".asmeta";

        /// <summary>
        /// Reads the segments after "/t/" as marker/value pairs, the value being the segment after
        /// its marker. Example: ".../t/o/org1/a/act7/l/log3/addf/x.docx" gives parts [o, org1, a,
        /// act7, l, log3, addf, x.docx] and returns AppData + DocumentPath +
        /// "org1\actions\act7\log3\".
        /// </summary>
        private static string BuildDocumentFolderPath(string uri)
        {
            // Only the first "/t/" counts; adding 3 skips past it.
            int index = uri.IndexOf("/t/");
            string[] parts = uri.Substring(index + 3).Split("/".ToCharArray());
            string actionfolder = "\\";

            // "addf" selects the action layout and "dtw" the template layout keyed by the segment
            // after it; with neither, documents go straight under the organisation folder.
            if (Array.IndexOf(parts, "addf") > -1)
            {
                // Action documents nest as actions\<action key>\<logbook key>, with a timestamped
                // folder per download below (BuildPath), the levels RemoveExpiredFiles walks.
                string actionKey = CheckFolderName(parts[Array.IndexOf(parts, "a") + 1]);
                string logbookKey = CheckFolderName(parts[Array.IndexOf(parts, "l") + 1]);
                actionfolder += "actions\\" + actionKey + "\\" + logbookKey;
            }
            else if (Array.IndexOf(parts, "dtw") > -1)
            {
                string templateKey = CheckFolderName(parts[Array.IndexOf(parts, "dtw") + 1]);
                actionfolder += "templates\\" + templateKey;
            }

            // The organisation key is read for every layout.
            string organisationKey = CheckFolderName(parts[Array.IndexOf(parts, "o") + 1]);
            string rootPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Constants.DocumentPath;
            string documentFolderPath = Constants.DocumentPath + organisationKey + actionfolder + "\\";
            // GetFullPath resolves any ".." so the prefix test compares real locations; the length
            // test also rejects a result equal to the documents root itself.
            string fullRoot = Path.GetFullPath(rootPath);
            string fullPath = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + documentFolderPath);
            if (!fullPath.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase) || fullPath.Length <= fullRoot.Length)
            {
                throw new ArgumentException("Document URI resolves outside the documents folder: " + uri);
            }
            // Keeps the trailing backslash, which BuildPath relies on when appending the timestamp
            // folder name.
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + documentFolderPath;
        }

        /// <summary>
        /// Rejects "." and ".." and any character invalid in a file name, which includes the path
        /// separators, so each key becomes exactly one folder level.
        /// </summary>
        private static string CheckFolderName(string name)
        {
            if (name == "." || name == ".." || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException("Invalid folder name in document URI: " + name);
            }
            return name;
        }

        /// <summary>
        /// Takes the last segment of the unescaped local path, splits it on separators and reserved
        /// characters and rejoins the pieces with hyphens, so "a:b*c.docx" becomes "a-b-c.docx";
        /// runs of such characters at either end vanish because empty pieces are dropped.
        /// folderPath must end with a separator.
        /// </summary>
        public static string BuildFilePath(Uri uri, string folderPath)
        {
            char[] invalidChars = { '\\', '/', ':', '*', '\"', '<', '>', '|', '!' };
            var fileName = Path.GetFileName(uri.LocalPath);
            var parts = fileName.Split(invalidChars, StringSplitOptions.RemoveEmptyEntries);
            fileName = string.Join("-", parts);
            return folderPath + fileName;
        }

        /// <summary>
        /// Writes, overwriting any existing sidecar, the source URL, the creation time as
        /// DateTime.ToString in the current culture (read back later with DateTime.TryParse),
        /// lastChanged false and empty request fields. Returns false after showing the error if
        /// writing fails.
        /// </summary>
        public static bool CreateMetadataFile(string path, string uri)
        {
            try
            {
                var file = path + metaExtension;

                var meta = new
                {
                    uri,
                    created = DateTime.Now.ToString(),
                    lastChanged = false,
                    requestUri = "",
                    requestId = ""
                };

                File.WriteAllText(file, meta.ToJSON());
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"{ex.GetType()}{Environment.NewLine}{ex.Message}", "Error creating metadata file");
            }
            return false;
        }

        /// <summary>
        /// The second-resolution timestamp folder keeps repeated downloads of one document apart;
        /// two downloads within the same second share a folder and File.Create overwrites the
        /// earlier file.
        /// </summary>
        public static string BuildPath(Uri uri)
        {
            var documentFolderPath = BuildDocumentFolderPath(uri.AbsoluteUri);

            string folderName = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
            string folderPath = documentFolderPath + folderName + "\\";
            Directory.CreateDirectory(folderPath);

            return BuildFilePath(uri, folderPath);
        }

        /// <summary>
        /// Returns the local path only when the request succeeded, the file was written and its
        /// sidecar created; otherwise null. A non-success status returns null with no message, and
        /// an invalid document path throws from BuildPath.
        /// </summary>
        public static async Task<string> DownloadDocumentAsync(Uri uri)
        {
            var response = await GetFileAsync(uri.AbsoluteUri);
            if (response != null && response.IsSuccessStatusCode)
            {
                string path = BuildPath(uri);
                try
                {
                    using (var fileStream = File.Create(path))
                    {
                        await response.Content.CopyToAsync(fileStream);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"{ex.GetType()}{Environment.NewLine}{ex.Message}", "Unable to write file");
                    return null;
                }
                if (CreateMetadataFile(path, uri.AbsoluteUri))
                {
                    return path;
                }
            }
            return null;
        }

        /// <summary>
        /// A thrown request error is shown and yields null; non-success responses are returned
        /// unchanged for the caller to check.
        /// </summary>
        private static async Task<HttpResponseMessage> GetFileAsync(string path)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, path);
                    return await client.SendAsync(request);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"{ex.GetType()}{Environment.NewLine}{ex.Message}", "Error requesting file");
                }
                return null;
            }
        }

        /// <summary>
        /// Streams the file as the body of a PUT to url and returns true only for a success status
        /// code, showing the status and reason otherwise.
        /// </summary>
        private static async Task<bool> SaveToFenvirexAsync(string url, string path)
        {
            var result = false;
            try
            {
                using (var client = new HttpClient())
                {
                    // FileShare.ReadWrite lets the file be opened while another process still
                    // holds it open for writing.
                    FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    try
                    {
                        HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Put, url);
                        message.Content = new StreamContent(file);
                        var response = await client.SendAsync(message);
                        if (response.IsSuccessStatusCode)
                        {
                            result = true;
                        }
                        else
                        {
                            MessageBox.Show(
                                response.StatusCode.ToString() + " reason: " + response.ReasonPhrase, "Save failed",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("SaveToFenvirexAsync error: " + ex.Message);
                        return false;
                    }
                    finally
                    {
                        file.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // This outer handler catches failures opening the file, such as a missing path,
                // before any request is sent.
                MessageBox.Show(ex.InnerException + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace, "Save failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return result;
        }

        /// <summary>
        /// Saves the file to Fenvirex then updates the metadata file
        /// </summary>
        public static async Task<bool> SaveToFenvirexAsync(string path)
        {
            // Read the metadata file
            var metapath = path + metaExtension;
            // The sidecar's uri is the URL the document was downloaded from, so the upload goes
            // back to that same URL.
            dynamic metadata = GetMetadata(metapath);
            if (metadata != null)
            {
                // Send file to fenvirex
                var isSaved = await SaveToFenvirexAsync(metadata.uri, path);
                // Write the metadata changes
                if (isSaved)
                {
                    // Keeps uri and created, so expiry is still measured from the download time;
                    // resets lastChanged to false, moves the previous lastChanged into requestUri
                    // and records the upload time in requestId.
                    var meta = new
                    {
                        uri = metadata.uri,
                        created = metadata.created,
                        lastChanged = false,
                        requestUri = metadata.lastChanged,
                        requestId = DateTime.Now.ToString()
                    };
                    // Outside any try block, so a failed sidecar write throws to the caller even
                    // though the upload succeeded.
                    File.WriteAllText(metapath, meta.ToJSON());
                }
                return isSaved;
            }
            return false;
        }

        /// <summary>
        /// Walks org\actions\&lt;action&gt;\&lt;logbook&gt;\&lt;timestamp&gt; folders and deletes a
        /// timestamp folder only when both its sidecar and its document are found. With types, the
        /// document is the first file whose extension equals any type's Extension; without, it is
        /// the sidecar path minus ".asmeta". Returns false if any deletion fails; an exception ends
        /// the whole walk.
        /// </summary>
        public static bool RemoveExpiredFiles(List<ISaveFileType> types = null, bool checkExpiry = false)
        {
            var result = true;
            try
            {
                var rootPath = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Constants.DocumentPath);
                if (rootPath.Exists)
                {
                    // Loop through each organisation in the documents folder
                    foreach (DirectoryInfo org in rootPath.GetDirectories())
                    {
                        DirectoryInfo[] folders = org.GetDirectories();

                        DirectoryInfo actionFolder = folders.FirstOrDefault(d => d.Name.Equals("actions"));
                        // Action documents
                        if (actionFolder != null)
                        {
                            foreach (DirectoryInfo actionKeyFolder in actionFolder.GetDirectories())
                            {
                                if (actionKeyFolder.Exists)
                                {
                                    foreach (DirectoryInfo folder in actionKeyFolder.GetDirectories().SelectMany(logbook => logbook.GetDirectories()))
                                    {
                                        FileInfo[] files = folder.GetFiles();
                                        FileInfo meta = files.FirstOrDefault(f => f.Extension == metaExtension);
                                        FileInfo file;
                                        if (types != null)
                                        {
                                            file = files.FirstOrDefault(f => types.Any(t => t.Extension == f.Extension));
                                        }
                                        else
                                        {
                                            // "x.docx.asmeta" becomes "x.docx"; the FileInfo is
                                            // built whether or not that file exists.
                                            file = meta != null ? new FileInfo(meta.FullName.Substring(0, meta.FullName.Length - metaExtension.Length)) : null;
                                        }
                                        if (file != null && meta != null)
                                        {
                                            // If we also need to check if this is expired
                                            if (checkExpiry)
                                            {
                                                dynamic metadata = GetMetadata(meta.FullName);
                                                // If can't get metadata, continue with the deletion
                                                if (metadata != null)
                                                {
                                                    DateTime createdOld;
                                                    var succeeded = DateTime.TryParse(metadata.created, out createdOld);
                                                    // Math.Abs treats times up to 48 hours in the future
                                                    // as fresh too; created 30 hours ago gives 30 ≤ 48
                                                    // and the folder is kept, 49 hours and it is
                                                    // deleted. An unparseable time falls through to
                                                    // deletion.
                                                    if (succeeded && Math.Abs((DateTime.Now - createdOld).TotalHours) <= 48)
                                                    {
                                                        continue;
                                                    }
                                                }
                                            }
                                            // The whole timestamp folder goes, including any other
                                            // files in it.
                                            var deleted = DeleteAsFile(file, meta, folder, folder.Parent);
                                            result = deleted && result;
                                        }
                                    }

                                    // Delete the logbook directories left empty, then the action directory if none remain
                                    foreach (DirectoryInfo logbook in actionKeyFolder.GetDirectories().Where(l => !l.EnumerateFileSystemInfos().Any()))
                                    {
                                        // Delete without recursion succeeds only on an empty
                                        // directory, which the filter has just ensured.
                                        logbook.Delete();
                                    }
                                    if (!actionKeyFolder.GetDirectories().Any())
                                    {
                                        actionKeyFolder.Delete();
                                    }
                                }
                            }
                        }

                        // Template documents
                        DirectoryInfo templateFolder = folders.FirstOrDefault(d => d.Name.Equals("templates"));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.LogException(ex, "SharepointHelper.RemoveExpiredFiles Error clearing cache files");
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Deletes the document, then the sidecar, then the folder recursively; the first failure
        /// is logged, returns false and leaves the later items in place.
        /// </summary>
        private static bool DeleteAsFile(FileInfo file, FileInfo meta, DirectoryInfo dir, DirectoryInfo logbookDir)
        {
            try
            {
                file.Delete();
                meta.Delete();
                dir.Delete(true);
                return true;
            }
            catch (Exception ex)
            {
                ErrorHelper.LogException(ex, "SharepointHelper.DeleteAsFile error deleting file");
            }
            return false;
        }

        /// <summary>
        /// Returns the sidecar as a fastJSON dynamic object, so members such as uri and created are
        /// bound at runtime; an unreadable or unparsable file is logged and yields null.
        /// </summary>
        private static Object GetMetadata(string path)
        {
            try
            {
                var json = File.ReadAllText(path);
                return json.ToDynamic();
            }
            catch (Exception ex)
            {
                ErrorHelper.LogException(ex, "SharepointHelper.GetMetadata error retreiving meta file");
            }
            return null;
        }
    }
}
