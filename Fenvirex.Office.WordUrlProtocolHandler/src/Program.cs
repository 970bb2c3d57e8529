/*
 * Handles a URL launched through a custom protocol. The argument is rewritten to an https URL, and
 * only hosts under two accepted domains with a subdomain pass. Such a URL either forwards an OAuth
 * code over a local named pipe or downloads a document to open or print. Opening checks API
 * authorization and the Office add-in's registry load setting, downloads into an id-based folder
 * under the application-data documents root, writes a .asmeta metadata file beside it, then starts
 * the Office program chosen by extension. Printing sends downloaded PDFs to the shell print verb,
 * and every error surfaces as a message box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Messages.Responses;
using Fenvirex.Api.Rest.Windows.Desktop;
using fastJSON;
using Fenvirex.Office.WordUrlProtocolHandler.Properties;

namespace Fenvirex.Office.WordUrlProtocolHandler
{
    class Program
    {
        /// <summary>
        /// Relative folder that InitTraceLogger appends to the roaming application-data path; its
        /// leading and trailing backslashes make the joined string a well-formed folder path.
        /// </summary>
        public static string LogPath = "\\Fenvirex\\asup\\Logs\\";

        /// <summary>
        /// Root of every downloaded document, relative to the application-data folder;
        /// BuildDocumentFolderPath builds below it and EnsureWithinDocumentsFolder refuses any
        /// folder that resolves outside it.
        /// </summary>
        private const string DocumentsBasePath = "\\Fenvirex\\Office\\Documents\\";

        /// <summary>
        /// Extensions are lowercase without a dot and matched exactly, so an upper-case DOCX falls
        /// in none of these lists; OpenInOffice and CheckPluginEnabled share them.
        /// </summary>
        private static string[] wordExtensions = new string[]
        {
            "docx",
            "doc",
            "dot",
            "dotx",
            "rtf"
        };

        private static string[] excelExtensions = new string[]
        {
            "xls",
            "xlsx",
            "csv",
            "tsv"
        };

        private static string[] powerpointExtensions = new string[]
        {
            "ppt",
            "pptx"
        };
        /// <summary>
        /// The launched URL comes from the first argument, and Wait blocks the synchronous Main
        /// until all async handling has finished, so the process does not end mid-download.
        /// </summary>
        static void Main(string[] args)
        {
            if (Settings.Default.Trace)
            {
                InitTraceLogger();
            }
            // These serializer settings are process-wide and govern the JSON that
            // CreateMetadataFile writes for its anonymous metadata object.
            fastJSON.JSON.Parameters.UseExtensions = false;
            fastJSON.JSON.Parameters.EnableAnonymousTypes = true;
            HandleProtocol(args[0]).Wait();
        }

        private static void OpenMicrosoftOffice(string file)
        {
            var url = "https://" + file.Substring(7, file.Length - 7);

            Uri uriResult;
            var result = Uri.TryCreate(url, UriKind.Absolute, out uriResult)
                         && uriResult.Scheme == Uri.UriSchemeHttps;

            var segments = result ? uriResult.Host.Split(".".ToCharArray()) : new string[0];
            var domain = string.Join(".", segments.Reverse().Take(2).Reverse());

            if (result)
            {
                if (domain == "fenvirex.com" || domain == "fenvirexlabs.com")
                {
                    var absoluteUrl = uriResult.GetLeftPart(UriPartial.Path);
                    int extensionStart = absoluteUrl.LastIndexOf(".") + 1;
                    string extension = absoluteUrl.Length > extensionStart ? absoluteUrl.Substring(extensionStart) : "";

                    var wordExtensions = new string[]
                    {
                        "docx",
                        "doc",
                        "dot",
                        "dotx",
                        "rtf"
                    };

                    var excelExtensions = new string[]
                    {
                        "xls",
                        "xlsx",
                        "csv",
                        "tsv"
                    };

                    var powerpointExtensions = new string[]
                    {
                        "ppt",
                        "pptx"
                    };

                    var startInfo = new ProcessStartInfo();

                    if (wordExtensions.Contains(extension))
                    {
                        startInfo.FileName = "WINWORD.EXE";
                    }
                    else if (excelExtensions.Contains(extension))
                    {
                        startInfo.FileName = "EXCEL.EXE";
                    }
                    else if (powerpointExtensions.Contains(extension))
                    {
                        startInfo.FileName = "POWERPNT.EXE";
                    }
                    else
                    {
                        MessageBox.Show("Unable to open " + url + Environment.NewLine + "Unknown file extension: " + extension);
                        return;
                    }

                    startInfo.Arguments = uriResult.AbsoluteUri;

                    Process.Start(startInfo);

                    return;
                }
            }

            MessageBox.Show("Unable to open " + url + Environment.NewLine + "Invalid URL");
        }

        private static async Task HandleProtocol(string input)
        {
            var url = "https://" + input.Substring(7, input.Length - 7);

            Uri uriResult;
            var result = Uri.TryCreate(url, UriKind.Absolute, out uriResult)
                         && uriResult.Scheme == Uri.UriSchemeHttps;

            // The domain is the last two host labels: docs.api.example.com splits into four labels
            // and gives example.com, while an invalid URL gives no labels and an empty domain.
            var segments = result ? uriResult.Host.Split(".".ToCharArray()) : new string[0];
            var domain = string.Join(".", segments.Reverse().Take(2).Reverse());

            if (result)
            {
                if (domain == "fenvirex.com" || domain == "fenvirexlabs.com")
                {
                    // At least three labels are needed because the label before the domain chooses
                    // the route; a two-label host is refused with No subdomain.
                    if (segments.Length >= 3)
                    {
                        // A host whose third-from-last label is api, with the path /oauthCode,
                        // carries an OAuth code and is handed on instead of opening a document.
                        if (segments[segments.Length - 3] == "api" && uriResult.AbsolutePath == "/oauthCode")
                        {
                            PassOauthCode(uriResult);
                            return;
                        }

                        var query = uriResult.Query;
                        string opParam = null;

                        if (!string.IsNullOrEmpty(query))
                        {
                            // The leading ? is dropped before splitting on &. The first parameter
                            // starting with op wins, and its value is whatever follows the last =:
                            // op=print gives print, while a bare op gives op and falls to the
                            // default.
                            opParam = uriResult.Query.Substring(1).Split(new[] { '&' }).FirstOrDefault(qp => qp.StartsWith("op"));
                        }

                        if (opParam != null)
                        {
                            // Only print takes its own path; every other value, the named ones
                            // included, opens the document.
                            switch (opParam.Split(new[] { '=' }).Last())
                            {
                                case "open":
                                    await OpenInOffice(uriResult);
                                    break;
                                case "print":
                                    await PrintFile(uriResult);
                                    break;
                                case "direct-print":
                                case "auto-print":
                                case "save-open":
                                default:
                                    await OpenInOffice(uriResult);
                                    break;
                            }
                        }
                        else
                        {
                            await OpenInOffice(uriResult);
                        }

                        return;
                    }
                    else
                    {
                        MessageBox.Show("Unable to open " + url + Environment.NewLine + "No subdomain");
                        return;
                    }
                }
            }

            MessageBox.Show("Unable to open " + url + Environment.NewLine + "Invalid URL");
        }

        /// <summary>
        /// Hands the code to whichever local process serves the named pipe.
        /// </summary>
        private static void PassOauthCode(Uri uri)
        {
            MessageBox.Show("Auth not yet implemented, url: " + uri.AbsoluteUri);

            // Drops the first six characters of the query, so ?code=abc yields abc; any parameter
            // after the code stays in the string.
            var code = uri.Query.Substring(6);
            try
            {
                using (var client = new NamedPipeClientStream("Fenvirex.Api.OauthCodePipe"))
                {
                    // Waits up to 10000 ms for a pipe server; if none appears, Connect throws
                    // TimeoutException, which the catch below shows.
                    client.Connect(10000);

                    // Disposing the writer also closes the pipe stream, so the server reads the
                    // single line and then end of input.
                    using (var writer = new StreamWriter(client))
                    {
                        writer.WriteLine(code);
                        writer.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error sending code over named pipe" + Environment.NewLine + 
                                ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Downloads the document, then prints it only when the URL path ends in pdf, through the
        /// print action the shell associates with the file.
        /// </summary>
        private static async Task PrintFile(Uri uriResult)
        {
            var absoluteUri = uriResult.GetLeftPart(UriPartial.Path);
            // The extension is the text after the last dot of the URL without query or fragment:
            // .../report.pdf?op=print gives pdf. With no dot, LastIndexOf returns -1, the start
            // becomes 0 and the whole URL is the extension, which matches nothing.
            int extensionStart = absoluteUri.LastIndexOf(".") + 1;
            string extension = absoluteUri.Length > extensionStart ? absoluteUri.Substring(extensionStart) : "";

            string path;
            try
            {
                path = await DownloadDocumentAsync(uriResult);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Unable to print file, error downloading document");
                return;
            }

            // The type check follows the download, so a non-PDF document is still saved with its
            // metadata file before being refused.
            if (extension != "pdf")
            {
                MessageBox.Show("Unable to print file, file type not supported");
                return;
            }

            MessageBox.Show("Printing " + path);

            // With UseShellExecute at its .NET Framework default of true, FileName may be a
            // document and Verb picks the print action registered for its type.
            var printProcessInfo = new ProcessStartInfo
            {
                FileName = path,
                Verb = "print",
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            var printProcess = new Process
            {
                StartInfo = printProcessInfo
            };
            printProcess.Start();
            // WaitForInputIdle returns once the started program's message loop is idle; a fixed
            // 3000 ms pause then runs before its window is closed.
            printProcess.WaitForInputIdle();

            System.Threading.Thread.Sleep(3000);
            // CloseMainWindow returns false when the process has no main window or the close
            // message cannot be sent, and the process is then killed outright.
            if (false == printProcess.CloseMainWindow())
                printProcess.Kill();
        }

        private static void AutoPrintFile(Uri uriResult)
        {
            MessageBox.Show("auto-print not implemented, url: " + uriResult.AbsoluteUri);
        }

        private static void SaveAndOpenInOffice(Uri uriResult)
        {
            MessageBox.Show("save-open not implemented, url: " + uriResult.AbsoluteUri);
        }

        /// <summary>
        /// Authorization and the add-in load setting are checked before anything is downloaded. The
        /// Office program is chosen only after the file is on disk, so a document with an unknown
        /// extension is refused after its download.
        /// </summary>
        private static async Task OpenInOffice(Uri uriResult)
        {
            Log("OpenInOffice()");
            var absoluteUri = uriResult.GetLeftPart(UriPartial.Path);
            // Same extension rule as in PrintFile: text after the last dot of the URL path.
            int extensionStart = absoluteUri.LastIndexOf(".") + 1;
            string extension = absoluteUri.Length > extensionStart ? absoluteUri.Substring(extensionStart) : "";

            var authorized = await CheckAuthorization();
            if (!authorized)
            {
                MessageBox.Show("Office plugin is not authorized", "Unable to open file");
                return;
            }

            // An extension outside the three lists passes this check and is refused further down
            // instead.
            if (!CheckPluginEnabled(extension))
            {
                MessageBox.Show("Office plugin load behavior set to unloaded", "Unable to open file");
                return;
            }

            string path = null;
            try
            {
                // Any exception from the download is shown here, such as the
                // InvalidOperationException for a folder outside the documents root. path then
                // stays null, as it also does when DownloadDocumentAsync returns null after its
                // own message.
                path = await DownloadDocumentAsync(uriResult);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.GetType() + Environment.NewLine + ex.Message, "Error downloading file");
            }

            if (path == null)
            {
                return;
            }
            
            var startInfo = new ProcessStartInfo();

            if (wordExtensions.Contains(extension))
            {
                startInfo.FileName = "WINWORD.EXE";
            }
            else if (excelExtensions.Contains(extension))
            {
                startInfo.FileName = "EXCEL.EXE";
            }
            else if (powerpointExtensions.Contains(extension))
            {
                startInfo.FileName = "POWERPNT.EXE";
            }
            else
            {
                MessageBox.Show("Unable to open " + uriResult.AbsoluteUri + Environment.NewLine + "Unknown file extension: " + extension);
                return;
            }

            // Quoting keeps a path with spaces together as one argument.
            startInfo.Arguments = "\"" + path + "\"";
            Process.Start(startInfo);
        }

        /// <summary>
        /// Reads ids from the path segments after the first /t/, each id being the segment after
        /// its marker. Example: .../t/o/7/a/12/l/3/addf/x.docx gives member group 7 and, because
        /// addf is present, actions\12\3, so the folder is the documents root plus 7\actions\12\3\.
        /// With dtw/9 instead it is 7\templates\9\, and with neither marker it is just 7\.
        /// </summary>
        private static string BuildDocumentFolderPath(string uri)
        {
            var documentPathStartPosition = uri.IndexOf("/t/");
            var uriSegments = uri.Substring(documentPathStartPosition + 3).Split("/".ToCharArray());

            var directoryPath = @"\";

            if (Array.IndexOf(uriSegments, "addf") > -1)
            {
                var actionId = uriSegments[Array.IndexOf(uriSegments, "a") + 1];
                var libraryId = uriSegments[Array.IndexOf(uriSegments, "l") + 1];

                directoryPath = directoryPath + @"actions\" + actionId + @"\" + libraryId;
            }
            else if (Array.IndexOf(uriSegments, "dtw") > -1)
            {
                var documentTemplateId = uriSegments[Array.IndexOf(uriSegments, "dtw") + 1];

                directoryPath = directoryPath + @"templates\" + documentTemplateId;
            }

            // When o is absent, IndexOf returns -1 and the first segment is taken as the member
            // group id. A marker that is the last segment makes the +1 index throw
            // IndexOutOfRangeException.
            var memberGroupId = uriSegments[Array.IndexOf(uriSegments, "o") + 1];

            var basePath = DocumentsBasePath + memberGroupId + directoryPath + @"\";

            return EnsureWithinDocumentsFolder(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + basePath);
        }

        /// <summary>
        /// GetFullPath resolves . and .. segments, so an id of .. that climbs above the documents
        /// root yields a path outside it and throws. The prefix test ignores case, as Windows paths
        /// do, and the input is returned as given, not normalised.
        /// </summary>
        private static string EnsureWithinDocumentsFolder(string folderPath)
        {
            var documentsFolder = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + DocumentsBasePath);
            var fullPath = Path.GetFullPath(folderPath);
            if (!fullPath.StartsWith(documentsFolder, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Invalid document folder: " + folderPath);
            }
            return folderPath;
        }

        /// <summary>
        /// The file name is the last segment of the URL path. Each run of the listed characters is
        /// removed and the pieces are joined with -, so a:b**c.docx becomes a-b-c.docx. folderPath
        /// must already end in a backslash.
        /// </summary>
        private static string BuildFilePath(Uri uri, string folderPath)
        {
            var invalid = new[] { '/', '\\', ':', '*', '!', '"', '<', '>', '|' };
            var fileName = Path.GetFileName(uri.LocalPath);
            var filteredFileNameSegments = fileName.Split(invalid, StringSplitOptions.RemoveEmptyEntries);
            string filteredFileName = string.Join("-", filteredFileNameSegments);
            return folderPath + filteredFileName;
        }

        private static bool CreateMetadataFile(string path, string uri)
        {
            try
            {
                var metadataFilePath = path + ".asmeta";

                var metadata = new
                {
                    uri = uri,
                    created = DateTime.Now.ToString(),
                    checkedout = false,
                    hash = "",
                    hashedlocation = ""
                };
                File.WriteAllText(metadataFilePath, JSON.ToJSON(metadata));
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.GetType() + Environment.NewLine + ex.Message, "Error creating metadata file");
            }
            return false;
        }

        /// <summary>
        /// Returns the saved file's path, or null when the request fails, when the status is not a
        /// success (with no message in that case), or when writing the file or its metadata fails.
        /// Errors from building the folder or creating directories are not caught here and reach
        /// the caller.
        /// </summary>
        private static async Task<string> DownloadDocumentAsync(Uri uri)
        {            
            var fileResponse = await GetFileAsync(uri.AbsoluteUri); 
            if (fileResponse != null && fileResponse.IsSuccessStatusCode)
            {
                var folderPath = BuildDocumentFolderPath(uri.AbsoluteUri);
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                // Each download gets its own folder named to the second, so reopening a document
                // keeps earlier copies; two downloads in the same second share a folder, and the
                // later one overwrites a same-named file.
                string folderName = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
                var directoryPath = folderPath + folderName + @"\";
                Directory.CreateDirectory(directoryPath);
                var filePath = BuildFilePath(uri, directoryPath);
                try
                {
                    using (var fileStream = File.Create(filePath))
                    {
                        await fileResponse.Content.CopyToAsync(fileStream);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.GetType() + Environment.NewLine + ex.Message, "Unable to write file");
                    return null;
                }
                
                if (CreateMetadataFile(filePath, uri.AbsoluteUri))
                {
                    return filePath;
                }
            }

            return null;
        }

        /// <summary>
        /// Sends a plain GET with a fresh HttpClient. SendAsync's default completion option reads
        /// the whole body before returning, so the content can still be copied after the client is
        /// disposed. Non-success statuses come back as a response; only transport errors are
        /// caught, shown and turned into null.
        /// </summary>
        private static async Task<HttpResponseMessage> GetFileAsync(string path)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, path);
                    return await client.SendAsync(request);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.GetType() + Environment.NewLine + ex.Message, "Error requesting file");
                }
                return null;
            }
        }

        /// <summary>
        /// The result is api.Authorized on every path. The users/current request only adds log
        /// lines: a failed request still returns true, because Authorized had to be true to reach
        /// it. Exceptions from the request are not caught.
        /// </summary>
        private static async Task<bool> CheckAuthorization()
        {
            Log("CheckAuthorization()");
            var api = BuildApiClient("Fenvirex.Office.UPH");
            if (api.Authorized)
            {
                Log("Authorized: " + api.Authorized.ToString());
                var response = await api.Get("users", null, null, "/current");
                if (response.Success)
                {
                    Log("Get users success");
                    return true;
                }
                else
                {
                    Log("Get users failed");
                }
            }

            Log("Authorized: " + api.Authorized.ToString());
            return api.Authorized;
        }
        
        /// <summary>
        /// Looks up the add-in's LoadBehavior under the current user's Office Addins key for the
        /// program matching the extension. A missing key or value, or the value 3, counts as
        /// enabled, and any other number gives false. Unknown extensions, and any read or
        /// conversion error, also count as enabled.
        /// </summary>
        private static bool CheckPluginEnabled(string extension)
        {
            string plugin;

            if (wordExtensions.Contains(extension))
            {
                plugin = "Word";
            }
            else if (excelExtensions.Contains(extension))
            {
                plugin = "Excel";
            }
            else if (powerpointExtensions.Contains(extension))
            {
                plugin = "Powerpoint";
            }
            else
            {
                return true;
            }

            var name = "Fenvirex.Office." + plugin + "2013";
            // GetValue takes the full key name with its HKEY_CURRENT_USER root. It returns null
            // both when the key is missing and, through the null default, when the value is
            // missing.
            var path = "HKEY_CURRENT_USER\\Software\\Microsoft\\Office\\" + plugin + "\\Addins\\" + name;
            try
            {
                var loadBehavior = Microsoft.Win32.Registry.GetValue(path, "LoadBehavior", null);
                return loadBehavior == null || Convert.ToInt32(loadBehavior) == 3;
            }
            catch (Exception)
            {
            }

            return true;
        }

        /// <summary>
        /// Creates the REST client with a User-Agent header carrying the given name; folderPath is
        /// built only to be written to the log.
        /// </summary>
        private static ApiClient BuildApiClient(string userAgent)
        {
            Log("BuildApiClient()");
            const string clientId = "YOUR_CLIENT_ID";
            const string clientSecret = "YOUR_CLIENT_SECRET";
            var clientHeaders = new Dictionary<string, string> {{"User-Agent", userAgent}};
            var apiClient = new ApiClientFactory().BuildApiClient(clientId, clientSecret, null, clientHeaders);

            var folderPath = Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData) + 
                @"\Fenvirex\Api\Rest\"+ clientId + @"\";
            Log("folderPath: " + folderPath);

            return apiClient;
        }

        /// <summary>
        /// Adds a file listener for a new log file in the LogPath folder under roaming application
        /// data. Date parts are not zero-padded, so month 1 with day 12 and month 11 with day 2
        /// both write 112 there. AutoFlush sends each line to the file at once, so nothing is held
        /// back when the process ends.
        /// </summary>
        private static void InitTraceLogger()
        {
            string localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + LogPath;
            string applicationName = "asup-";
            string fileName = localAppDataPath + applicationName + DateTime.Now.Year + DateTime.Now.Month + DateTime.Now.Day + DateTime.Now.Hour + DateTime.Now.Minute + DateTime.Now.Second + ".txt";

            if (!Directory.Exists(localAppDataPath))
            {
                Directory.CreateDirectory(localAppDataPath);
            }
            TextWriterTraceListener myTextListener = new TextWriterTraceListener(fileName);
            Trace.AutoFlush = true;
            Trace.Listeners.Add(myTextListener);
        }

        /// <summary>
        /// Unless InitTraceLogger has run, only the default trace listeners receive these lines.
        /// </summary>
        private static void Log(string message)
        {
            Trace.WriteLine(DateTime.Now + " | " + message);
        }
    }
}
