/*
 * Describes one opened Office file. When the file sits in the Fenvirex documents cache under
 * roaming application data, it reads the folder names to tell a document from a template and to
 * pick out the organisation key and the file and action ids. SetDetails must run before the other
 * instance members, because only it sets the paths and ids. Saving passes FilePath to
 * SharepointHelper, and DeleteLocalFiles removes the file and prunes cache folders left empty.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fenvirex.Office.Common.Helpers;
using System.IO;
using System.Windows;

namespace Fenvirex.Office.Common.Models
{
    public class OfficeFile
    {
        #region Properties

        public string Name { get; private set; }

        public string Path { get; private set; }

        public string FilePath { get; private set; }

        /// <summary>
        /// True only when Path lies under the cache root tested by IsFenvirexPath.
        /// </summary>
        public bool IsAsFile { get; private set; }

        public string OrgKey { get; private set; }

        public string TemplateId { get; private set; }

        public string DocumentId { get; private set; }

        public string ActionId { get; private set; }

        public Models.AsFileType Type { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// path is the containing folder without a trailing separator, and name is joined to it
        /// with a backslash. Calling this again resets every id, so one instance can be reused.
        /// </summary>
        public void SetDetails(string name, string path)
        {
            Name = name;
            Path = path;
            FilePath = path + @"\" + name;
            IsAsFile = IsFenvirexPath(path);
            // A cache path that fits neither layout is of type None with no ids and gets OrgKey
            // from the template offset.
            if (IsAsFile)
            {
                var splitPath = path.Split("\\".ToCharArray());
                TemplateId = null;
                DocumentId = null;
                ActionId = null;
                Type = AsFileType.None;
                // The document layout is tested first. For example, "...\org\actions\12\34\leaf"
                // gives action id "12", document id "34" and an OrgKey of "org", which is the
                // fifth segment from the end.
                if (IsDocument(splitPath))
                {
                    Type = AsFileType.Document;
                    DocumentId = GetFileId(splitPath);
                    ActionId = GetActionId(splitPath);
                }
                else if (IsTemplate(splitPath))
                {
                    // For example, "...\org\templates\56\leaf" gives template id "56" and an
                    // OrgKey of "org", which is the fourth segment from the end.
                    Type = AsFileType.Template;
                    TemplateId = GetFileId(splitPath);
                }

                OrgKey = GetOrgKey(splitPath, Type);
            }
            else
            {
                OrgKey = null;
                TemplateId = null;
                DocumentId = null;
                ActionId = null;
                Type = AsFileType.None;
            }
        }

        /// <summary>
        /// Either argument overrides the matching instance path, so another file can be cleaned.
        /// Nothing outside the cache root is touched.
        /// </summary>
        public void DeleteLocalFiles(string filePath = null, string path = null)
        {
            if (IsFenvirexPath(filePath ?? FilePath))
            {
                // For "...\templates\56\leaf", docDir is "56" and orgDir is "templates", and the
                // name check below keeps the "templates" folder.
                var docVersionDir = new DirectoryInfo(path ?? Path);
                var docDir = docVersionDir.Parent;
                var orgDir = docDir.Parent;

                FileHelper.DeleteFile(filePath ?? FilePath);
                FileHelper.DeleteFolder(path ?? Path);

                // Clean up parent folders if this was the only item inside
                if (docDir.GetDirectories().Length == 0) // No doc versions left
                {
                    FileHelper.DeleteFolder(docDir.FullName);

                    // Organization folder is only removed if it isn't the templates folder
                    if (orgDir.Name != "templates" && orgDir.GetDirectories().Length == 0)
                    {
                        FileHelper.DeleteFolder(orgDir.FullName);
                    }
                }
            }
        }

        /// <summary>
        /// Counting from the end keeps this independent of how deep the cache root is. Too few
        /// segments gives null.
        /// </summary>
        private string GetOrgKey(string[] splitPath, AsFileType type)
        {
            int offset = type == AsFileType.Document ? 5 : 4;
            int len = splitPath.Length;
            if (len < offset)
            {
                return null;
            }
            return splitPath[len - offset];
        }

        private string GetActionId(string[] splitPath)
        {
            // There is no bounds check. SetDetails calls this only after IsDocument has shown
            // there are at least four segments.
            string idString = splitPath[splitPath.Length - 3]; // This is the Action Id (as a String)
            if (int.TryParse(idString, out _))
            {
                return idString;
            }
            else
            {
                return null;
            }
        }

        public static string GetFileIdFromFilePath(string path)
        {
            var splitPath = path.Split("\\".ToCharArray());
            // The file name is dropped, so "...\56\leaf\a.docx" is read like its folder and yields
            // "56".
            return GetFileId(splitPath.Take(splitPath.Length - 1).ToArray());
        }

        public static string GetFileId(string path)
        {
            return GetFileId(path.Split("\\".ToCharArray()));
        }

        private static string GetFileId(string[] splitPath)
        {
            string idString = (splitPath.Length >= 2) ? splitPath[splitPath.Length - 2] : null; // This is the fileId (as a String) for documents or templates
            // Only integer segments count as ids. A segment like "abc", or a path with fewer than
            // two segments, yields null.
            if (int.TryParse(idString, out _))
            {
                return idString;
            }
            else
            {
                return null;
            }
        }

        private bool IsDocument(string[] splitPath)
        {
            if (splitPath.Length >= 4 && splitPath[splitPath.Length - 4] == "actions")
            {
                return true;
            }
            return false;
        }
        private bool IsTemplate(string[] splitPath)
        {
            if (splitPath.Length >= 3 && splitPath[splitPath.Length - 3] == "templates")
            {
                return true;
            }
            return false;
        }

        public static bool IsFenvirexPath(string path)
        {
            try
            {
                if (path != null)
                {
                    string asFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Fenvirex\Office\Documents";
                    // The trailing backslash stops the root itself and sibling folders such as
                    // "Documents2" from matching. StartsWith is case-sensitive here.
                    return path.StartsWith(asFilePath + @"\");
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.LogException(ex, "Error checking file path");
            }

            return false;
        }

        public async Task SaveToFenvirexNewAsync(string remotePath)
        {
            // The metadata file carrying the remote path is written first, and then the ordinary
            // save runs on FilePath.
            SharepointHelper.CreateMetadataFile(FilePath, remotePath);
            await SaveToFenvirexAsync();
        }

        public async Task SaveToFenvirexAsync()
        {
            // A failed save is reported only through a message box. Nothing is thrown to the
            // caller.
            bool succeeded = await SharepointHelper.SaveToFenvirexAsync(FilePath);
            if (!succeeded)
            {
                ShowSaveFailed();
            }
        }

        /// <summary>
        /// Kept apart so that a save runs where WPF cannot be loaded.
        /// </summary>
        private static void ShowSaveFailed()
        {
            MessageBox.Show("Failed to save file to Fenvirex");
        }

        #endregion
    }
}
