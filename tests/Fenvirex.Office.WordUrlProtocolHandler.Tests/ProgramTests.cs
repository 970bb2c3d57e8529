/*
 * Tests the URL protocol handler's Program by calling its non-public static methods through
 * reflection, against an ApiServer started once for the whole class. The static constructor points
 * the config folder, the Office log and the OAuth URL at a temporary home folder. It also starts a
 * thread that records and closes every message box, so the handler never waits on one and each
 * test compares Boxes with the messages it expects. The programs under stubs/Office write their
 * name and argument to OFFICE_LOG, which Started polls. Each instance clears Boxes and the log,
 * and the Cleanup fixture stops the server and deletes the home folder after the last test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Windows.Desktop;
using Fenvirex.Stubs;
using Microsoft.Win32;
using Xunit;

namespace Fenvirex.Office.WordUrlProtocolHandler.Tests
{
    // Runs under Mono with MONO_IOMAP=all, stubs/Office first on PATH and a display (xvfb-run).
    public class ProgramTests : IClassFixture<ProgramTests.Cleanup>
    {
        public class Cleanup : IDisposable
        {
            public void Dispose()
            {
                Server.Dispose();
                Directory.Delete(Home, true);
            }
        }

        /// <summary>
        /// A fresh folder per run, so tokens and documents from earlier runs are never seen.
        /// </summary>
        static readonly string Home = Path.Combine(Path.GetTempPath(), "uph-" + Guid.NewGuid().ToString("N"));
        static readonly string OfficeLog = Path.Combine(Home, "office.log");
        static readonly List<string> Boxes = new List<string>();
        static readonly ApiServer Server = new ApiServer();
        static readonly string UserId;

        static ProgramTests()
        {
            Directory.CreateDirectory(Home);
            // Under Mono, ApplicationData follows XDG_CONFIG_HOME, so AppData and the token folder
            // land inside Home.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);
            Environment.SetEnvironmentVariable("OFFICE_LOG", OfficeLog);
            Server.Start();
            Environment.SetEnvironmentVariable(ApiClient.OAuthUrlSetting, Server.OAuthUrl);
            UserId = Server.Add("users", new { name = "Pat" });
            // A background thread, so its endless loop does not keep the process alive after the
            // tests finish.
            new Thread(CloseMessageBoxes) { IsBackground = true }.Start();
        }

        public ProgramTests()
        {
            // Boxes is shared with the closing thread, so it is cleared under the same lock it is
            // written under.
            lock (Boxes) Boxes.Clear();
            File.Delete(OfficeLog);
        }

        static string AppData { get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); } }
        static string TokenFolder { get { return AppData + "\\Fenvirex\\Api\\Rest\\YOUR_CLIENT_ID\\"; } }

        // Each message box is recorded as "caption|text" and closed.
        static void CloseMessageBoxes()
        {
            // The message box form keeps its text in a private field; the form's own Text holds
            // only the caption.
            var text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
                .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            var seen = new HashSet<Form>();
            while (true)
            {
                Thread.Sleep(50);
                try
                {
                    // Only forms with a handle can be invoked on. ToList copies the open forms so
                    // that closing one does not change the list being walked.
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.GetType() == text.DeclaringType && f.IsHandleCreated).ToList())
                    {
                        // A form may still be listed after Close was invoked, so seen keeps it
                        // from being recorded twice.
                        if (seen.Add(form)) lock (Boxes) Boxes.Add(form.Text + "|" + text.GetValue(form));
                        form.Invoke((Action)form.Close);
                    }
                }
                catch (Exception) { } // the list changed or the box closed meanwhile: look again
            }
        }

        static object Call(string method, params object[] args)
        {
            // Program's methods are non-public and static. Invoke wraps anything they throw in
            // TargetInvocationException.
            return typeof(Program).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        static Task Run(string method, string url)
        {
            // The handler methods take a Uri and return a Task, which the test awaits.
            return (Task)Call(method, new Uri(url));
        }

        static void Main(string link)
        {
            // Main runs on a pool thread and must end within 60 seconds, or the test fails instead
            // of hanging.
            Assert.True(Task.Run(() => Call("Main", new object[] { new[] { link } })).Wait(60000));
        }

        static void SignIn()
        {
            // Writes a token for the test user into the token folder, so the handler finds a
            // signed-in user.
            var t = Server.IssueToken(UserId);
            new TokenStore(TokenFolder, "token.json").Token = new ApiToken
            {
                AccessToken = t.AccessToken, RefreshToken = t.RefreshToken, Expiry = t.ExpiresIn,
                Endpoint = t.Endpoint, Type = "Bearer", Issued = DateTime.Now, Valid = true
            };
        }

        static string Document(string name, string extension, string content)
        {
            // The server gives the document a link, and that link is what the handler is asked to
            // open.
            var id = Server.Add("actiondocuments", new { name, extension, action = "42" });
            Server.SetDocumentContent(id, Encoding.UTF8.GetBytes(content));
            return (string)Server.Find("actiondocuments", id)["sharepointUrl"];
        }

        // The path the Office stand-in named program was started with.
        static string Started(string program)
        {
            // Tries 200 times, 50 ms apart (about ten seconds), for a line starting with the
            // program name and a space; the rest of that line is the path.
            for (var i = 0; i < 200; i++, Thread.Sleep(50))
            {
                var line = File.Exists(OfficeLog) ? File.ReadAllLines(OfficeLog).FirstOrDefault(l => l.StartsWith(program + " ")) : null;
                if (line != null) return line.Substring(program.Length + 1);
            }
            throw new TimeoutException(program + " was not started");
        }

        [Fact]
        public async Task Open_checks_sign_in_downloads_with_metadata_and_starts_Word()
        {
            SignIn();
            var url = Document("letter", ".docx", "Dear Pat") + "?op=open";
            // Log entries from this point on show what the open itself requested.
            var served = Server.Log.Count;

            await Run("OpenInOffice", url);

            var path = Started("WINWORD.EXE");
            // The download goes under the org, actions and the document's action id.
            Assert.StartsWith(AppData + "\\Fenvirex\\Office\\Documents\\o1\\actions\\42\\", path);
            Assert.EndsWith("\\letter.docx", path);
            Assert.Equal("Dear Pat", File.ReadAllText(path));
            // A sidecar file, named by appending .asmeta, holds the link and the creation time as
            // JSON.
            var meta = (IDictionary<string, object>)fastJSON.JSON.Parse(File.ReadAllText(path + ".asmeta"));
            Assert.Equal(url, meta["uri"]);
            Assert.True(DateTime.TryParse((string)meta["created"], out _));
            Assert.Contains("GET /api/users/current", Server.Log.Skip(served));
            Assert.Empty(Boxes);
        }

        [Fact]
        public async Task Open_refuses_without_sign_in_with_the_add_in_unloaded_and_for_an_unknown_type()
        {
            // Without a token, the first open must be refused.
            File.Delete(TokenFolder + "token.json");
            await Run("OpenInOffice", Document("memo", ".docx", "x"));
            SignIn();
            const string addIn = @"Software\Microsoft\Office\Word\Addins\Fenvirex.Office.Word2013";
            // The add-in's registry key is set so the handler sees it as unloaded, and the key is
            // removed again even if the open throws.
            Registry.CurrentUser.CreateSubKey(addIn).SetValue("LoadBehavior", 2);
            try { await Run("OpenInOffice", Document("memo", ".docx", "x") + "?op=open"); }
            finally { Registry.CurrentUser.DeleteSubKeyTree(addIn); }
            // The .xyz extension has no Office program, so the handler refuses it.
            var notes = Document("notes", ".xyz", "x");
            await Run("OpenInOffice", notes);

            Assert.Equal(new[]
            {
                "Unable to open file|Office plugin is not authorized",
                "Unable to open file|Office plugin load behavior set to unloaded",
                "|Unable to open " + notes + Environment.NewLine + "Unknown file extension: xyz"
            }, Boxes);
            // None of the three refusals started an Office program, so the log was never written.
            Assert.False(File.Exists(OfficeLog));
        }

        [Fact]
        public async Task Spreadsheets_and_slides_open_in_Excel_and_PowerPoint()
        {
            SignIn();
            await Run("OpenInOffice", Document("sums", ".csv", "1,2"));
            await Run("OpenInOffice", Document("deck", ".pptx", "p"));

            Assert.EndsWith("\\sums.csv", Started("EXCEL.EXE"));
            Assert.EndsWith("\\deck.pptx", Started("POWERPNT.EXE"));
        }

        [Fact]
        public async Task Print_hands_a_pdf_to_the_print_verb_and_refuses_other_types()
        {
            // Mono cannot run a document's print verb: Process.Start throws after the message.
            await Record.ExceptionAsync(() => Run("PrintFile", Document("bill", ".pdf", "%PDF-1.4") + "?op=print"));
            // A .docx cannot be printed, so the handler refuses it with a message.
            await Run("PrintFile", Document("memo", ".docx", "x") + "?op=print");

            Assert.Equal(2, Boxes.Count);
            Assert.StartsWith("|Printing ", Boxes[0]);
            // The message names the downloaded path, whose content is the pdf.
            Assert.Equal("%PDF-1.4", File.ReadAllText(Boxes[0].Substring("|Printing ".Length)));
            Assert.Equal("|Unable to print file, file type not supported", Boxes[1]);
        }

        [Fact]
        public async Task OauthCode_link_passes_the_code_on_the_named_pipe()
        {
            // The test serves the pipe; the handler connects and writes the code as one line.
            using (var pipe = new NamedPipeServerStream("Fenvirex.Api.OauthCodePipe"))
            {
                var line = Task.Run(() => { pipe.WaitForConnection(); return new StreamReader(pipe).ReadLine(); });

                // The link uses the asup scheme, and the message below shows it read back with
                // https.
                Main("asup://api.fenvirex.com/oauthCode?code=c0de");

                Assert.Equal("c0de", await line);
                Assert.Equal(new[] { "|Auth not yet implemented, url: https://api.fenvirex.com/oauthCode?code=c0de" }, Boxes);
            }
        }

        [Fact]
        public void Links_without_subdomain_or_of_another_domain_are_refused()
        {
            // Both links are refused, each with its own reason shown below.
            Main("asup://fenvirex.com/sp/letter.docx");
            Main("asup://docs.example.com/sp/letter.docx");

            Assert.Equal(new[]
            {
                "|Unable to open https://fenvirex.com/sp/letter.docx" + Environment.NewLine + "No subdomain",
                "|Unable to open https://docs.example.com/sp/letter.docx" + Environment.NewLine + "Invalid URL"
            }, Boxes);
        }

        [Fact]
        public void Document_folder_comes_from_the_link_and_stays_in_the_documents_folder()
        {
            var documents = AppData + "\\Fenvirex\\Office\\Documents\\";

            // The folder follows the link's segments: the value after /o/, then the action after
            // /a/ and the value after /l/, become nested folders. A dtw link goes under templates
            // instead.
            Assert.Equal(documents + "o1\\actions\\7\\9\\", Call("BuildDocumentFolderPath", "https://x.fenvirex.com/sp/t/t1/o/o1/a/7/l/9/addf/f.docx"));
            Assert.Equal(documents + "o1\\templates\\5\\", Call("BuildDocumentFolderPath", "https://x.fenvirex.com/sp/t/t1/o/o1/dtw/5/f.docx"));
            // A path that climbs out of the documents folder through .. throws
            // InvalidOperationException, which reflection wraps.
            var e = Assert.Throws<TargetInvocationException>(() => Call("BuildDocumentFolderPath", "https://x.fenvirex.com/sp/t/t1/o/..\\..\\Api/a/7/l/9/addf/f.docx"));
            Assert.IsType<InvalidOperationException>(e.InnerException);
        }

        [Fact]
        public void File_name_is_cleaned_of_separators()
        {
            // The * and : in the name become hyphens, and the cleaned name is appended to the
            // given folder.
            Assert.Equal("F\\a-b-c.docx", Call("BuildFilePath", new Uri("https://x.fenvirex.com/sp/addf/a*b:c.docx"), "F\\"));
        }
    }
}
