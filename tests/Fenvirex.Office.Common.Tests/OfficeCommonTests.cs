/*
 * Runs the shared Office code end to end against the ApiServer that Service starts. It covers
 * sign-in through AuthorizationViewModel, opening and caching documents, split downloads, log
 * zipping, cache expiry, name conflicts on save and attachment copy, paged action search, file
 * notes, time records and related actions. Most tests take a signed-in FenvirexApi from Service,
 * drive a view model, then read the server's records back to see what was created. RedirectHandler
 * and OneRequestTokenStore take the place of the browser and the token store where a test must
 * control sign-in or how long a token lives. Pump and DispatcherContext let view models that post
 * work to a WPF dispatcher finish on the test thread, and TimeoutAfter bounds waits on events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Interfaces;
using Fenvirex.Api.Rest.Windows.Desktop;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.Models;
using Fenvirex.Office.Common.UI.Interfaces;
using Fenvirex.Office.Common.UI.ViewModels;
using Fenvirex.Office.Common.UI.ViewModels.ActionExplorer;
using Xunit;

namespace Fenvirex.Office.Common.Tests
{
    public class OfficeCommonTests
    {
        /// <summary>
        /// Excel is the only save type, .xlsx, for the explorer tests. With it the document
        /// explorer shows Claim.xlsx but not Notes.docx, which is why Single finds exactly one item
        /// in the folder.
        /// </summary>
        static readonly List<ISaveFileType> Excel = new List<ISaveFileType> { new FileType { Name = "Excel", Extension = ".xlsx" } };

        /// <summary>
        /// Plays the browser: follows the authorize page to its redirect and hands back the code.
        /// </summary>
        class RedirectHandler : IOobAuthHandler
        {
            /// <summary>
            /// Gets the auth code without a browser. Redirects are off, so the authorize page's own
            /// response is read, and its Location header holds the redirect address that carries
            /// the code.
            /// </summary>
            public async Task<string> GetAuthCode(string url)
            {
                using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                {
                    var location = (await http.GetAsync(url)).Headers.Location.OriginalString;
                    // Takes everything after "code=" (five characters, hence + 5) and unescapes
                    // it, so a Location ending in "?code=a%2Fb" yields "a/b".
                    return Uri.UnescapeDataString(location.Substring(location.IndexOf("code=") + 5));
                }
            }

            /// <summary>
            /// There is nothing to cancel, because GetAuthCode finishes on its own once its single
            /// request returns.
            /// </summary>
            public void Cancel()
            {
            }
        }

        /// <summary>
        /// Hands out its token for one request only, as when another program signs out meanwhile.
        /// </summary>
        class OneRequestTokenStore : ITokenStore
        {
            ApiToken token;
            /// <summary>
            /// Reading Token empties the store. The first read gets the token and every later read
            /// gets null, which is how ASplitDownloadIsWholeOrNothing loses the token after the
            /// first part.
            /// </summary>
            public ApiToken Token { get { var t = token; token = null; return t; } set { token = value; } }
            /// <summary>
            /// Locks always succeed, so no request waits on another holder of the store.
            /// </summary>
            public bool CreateLock() { return true; }
            public bool ReleaseLock() { return true; }
        }

        /// <summary>
        /// What WPF sets on its UI thread: posts, such as an async void handler's exception, run
        /// on the dispatcher.
        /// </summary>
        class DispatcherContext : SynchronizationContext
        {
            /// <summary>
            /// Captured at construction, so it is the dispatcher of the thread that creates the
            /// context. Pump creates it on the test thread, the same thread whose frame it pushes.
            /// </summary>
            readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            /// <summary>
            /// Only Post is overridden. Posted callbacks are queued on the dispatcher at Normal
            /// priority and run while Pump's frame is pushed, not on a thread-pool thread.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { dispatcher.BeginInvoke(DispatcherPriority.Normal, d, state); }
        }

        /// <summary>
        /// Runs the dispatcher, as the host does, until done or the seconds are up.
        /// </summary>
        static void Pump(Func<bool> done, int seconds = 20)
        {
            // PushFrame keeps running dispatcher work until this frame's Continue becomes false.
            var frame = new DispatcherFrame();
            var end = DateTime.Now.AddSeconds(seconds);
            // Every 50 ms the timer sets Continue, which stays true only while done() is false and
            // the deadline has not passed. Pump therefore returns at most about 50 ms after done()
            // turns true, or once the given seconds run out.
            new DispatcherTimer(TimeSpan.FromMilliseconds(50), DispatcherPriority.Normal,
                (o, e) => frame.Continue = !done() && DateTime.Now < end, Dispatcher.CurrentDispatcher).Start();
            // The previous context is saved so the finally block can put it back.
            var context = SynchronizationContext.Current;
            // While pumping, any await that captures SynchronizationContext.Current, such as one
            // inside a view model, resumes on this dispatcher.
            SynchronizationContext.SetSynchronizationContext(new DispatcherContext());
            try
            {
                // Blocks here, running queued dispatcher work, until the timer stops the frame.
                Dispatcher.PushFrame(frame);
            }
            finally
            {
                // Restored even if the frame throws, so later awaits in the test do not post to a
                // dispatcher that nothing pumps.
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        [Fact]
        public async Task SignInLoadsUserAndSettingsAndSignOutClearsIt()
        {
            using (var s = new Service())
            {
                // Composed as FenvirexApiFactory does, with a handler that plays the browser.
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/";
                // The TokenStore lives under ApplicationData, which Service has pointed at a fresh
                // temp folder. No earlier token exists there, so OpenAuthorizationUrl has to go
                // through RedirectHandler.
                var client = new ApiClient("client", "secret", new TokenStore(appData, "token.json"), new RedirectHandler(), "http://localhost/token");
                var api = new FenvirexApi(client, new Api.Resources.Resources(client), new Api.Settings(appData), "ua");
                // Records Authorized at the first AuthChanged. TrySetResult ignores any later
                // raise, so the result is what the first change reported.
                var changed = new TaskCompletionSource<bool>();
                api.AuthChanged += (o, e) => changed.TrySetResult(api.Authorized);
                var vm = new AuthorizationViewModel(api);
                var closed = false;
                // Set when the view model asks its window to close, which the assert below expects
                // after a successful sign-in.
                vm.Close += () => closed = true;

                await vm.OpenAuthorizationUrl();

                Assert.True(vm.Success && closed);
                // TimeoutAfter fails the test if AuthChanged is not raised within ten seconds.
                Assert.True(await changed.Task.TimeoutAfter());
                // These values come from the user, division and settings that Service seeds,
                // loaded during sign-in.
                Assert.Equal("Ann Lee", api.CurrentUser.UserName);
                Assert.Equal("Lee Legal", api.CurrentUser.OrgName);
                Assert.Equal("o1", api.CurrentUser.OrgKey);
                Assert.Equal("Matter", api.ActionAlias);
                Assert.True(api.UseUtbms);

                // A new source is needed because the first one has already completed and would
                // keep its true result.
                changed = new TaskCompletionSource<bool>();
                await api.ResetAuth();
                // The change raised by ResetAuth must report false.
                Assert.False(await changed.Task.TimeoutAfter());
                Assert.False(api.Authorized);
            }
        }

        [Fact]
        public async Task OpenDownloadsTheDocumentIntoTheCacheWithItsMetadata()
        {
            using (var s = new Service())
            {
                // The documents sit inside the folder, so reaching one takes three steps: action,
                // then folder, then document.
                var folder = s.Server.Add("actionfolders", new { name = "Pleadings", action = s.ActionId });
                var docId = s.Server.Add("actiondocuments", new { name = "Claim.xlsx", action = s.ActionId, folder });
                s.Server.Add("actiondocuments", new { name = "Notes.docx", action = s.ActionId, folder });
                s.Server.SetDocumentContent(docId, new byte[] { 1, 2, 3 });
                var vm = new DocumentExplorerViewModel(await s.SignedIn(), Excel);
                string url = null;
                // url is kept only when the opened document has the expected id and name. Any
                // other open leaves it null, and new Uri below then throws.
                vm.OpenFromFenvirex += (id, u, file, name) => url = id == docId && name == "Claim.xlsx" ? u : null;

                // "smith" matches only the seeded action.
                await vm.SearchActions("smith");
                // The first step opens the single action in the results and the second its only
                // folder. The third opens the document, which raises OpenFromFenvirex.
                await vm.PerformItemAction(vm.CurrentItem.Contents.Single());
                await vm.PerformItemAction(vm.CurrentItem.Contents.Single());
                await vm.PerformItemAction(vm.CurrentItem.Contents.Single());

                // What FileOpDialog(Open) does with the address before handing the path to the host.
                var path = await SharepointHelper.DownloadDocumentAsync(new Uri(url));
                // The downloaded file holds exactly the bytes the server stores, and the .asmeta
                // file beside it records the address it came from.
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path));
                Assert.Contains(url, File.ReadAllText(path + ".asmeta"));

                var cached = new OfficeFile();
                // The cache folder is everything before the last backslash. From just the name and
                // that folder, OfficeFile recognises a cached document and recovers its
                // organisation, action and document ids.
                cached.SetDetails("Claim.xlsx", path.Substring(0, path.LastIndexOf('\\')));
                Assert.True(cached.IsAsFile);
                Assert.Equal(AsFileType.Document, cached.Type);
                Assert.Equal(new[] { "o1", s.ActionId, docId }, new[] { cached.OrgKey, cached.ActionId, cached.DocumentId });
            }
        }

        [Fact]
        public async Task ASplitDownloadIsWholeOrNothing()
        {
            using (var s = new Service())
            {
                // With a part size of 2 bytes, the five-byte file cannot come in one part, so the
                // download is split.
                s.Server.PartSize = 2;
                var file = s.Server.AddFile("big.bin", new byte[] { 1, 2, 3, 4, 5 });
                // All five bytes are joined into the file whose path DownloadFileAsync returns.
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, File.ReadAllBytes(await (await s.SignedIn()).Resources.Files.DownloadFileAsync(file, "big.bin")));

                // Parts after the first are refused when the token is gone.
                var issued = s.Server.IssueToken();
                // The token works for the first request only, because OneRequestTokenStore empties
                // itself on the first read.
                var store = new OneRequestTokenStore { Token = new ApiToken { AccessToken = issued.AccessToken, Expiry = issued.ExpiresIn, Endpoint = issued.Endpoint, Issued = DateTime.Now, Valid = true } };
                // No auth handler and no token address are given, so once the store is empty the
                // client has nothing to sign in with.
                var files = new Api.Resources.Resources(new ApiClient("client", "secret", store, null, null)).Files;
                // A download that loses its later parts returns null, not the path of a partial
                // file.
                Assert.Null(await files.DownloadFileAsync(file, "big.bin"));
            }
        }

        [Fact]
        public void LoggingGoesOnWhenZippingTheLogsFails()
        {
            // On Mono, ApplicationData follows XDG_CONFIG_HOME. A new temp folder therefore gives
            // this test an empty ApplicationData of its own.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "fenvirex-common-" + Guid.NewGuid().ToString("N")));
            var office = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Fenvirex/Office/";
            var logger = new TraceLogger("test");
            // A file where the logs are gathered for the zip.
            Directory.CreateDirectory(office + "Temp");
            // A plain file at this path blocks what ZipLogs needs there, so zipping fails with an
            // IOException.
            File.WriteAllText(office + "Temp/LogTemp", "");

            Assert.ThrowsAny<IOException>(() => logger.ZipLogs(7));
            // Written after the failure to show that trace output still reaches a log file.
            Trace.WriteLine("after the failed zip");

            // At least one file in the versioned Logs folder must contain the line written after
            // the failed zip.
            Assert.Contains(Directory.GetFiles(office + "Logs/2.0.9.7"), f => File.ReadAllText(f).Contains("after the failed zip"));
        }

        [Fact]
        public void RemoveExpiredFilesDeletesOnlyDocumentsOlderThanTwoDays()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "fenvirex-common-" + Guid.NewGuid().ToString("N")));
            // BuildPath puts the file under the organisation and action in this address, which is
            // the folder actionFolder names below.
            var uri = "http://host/sp/t/t1/o/o1/a/42/l/7/addf/Claim.xlsx";
            var path = SharepointHelper.BuildPath(new Uri(uri));
            File.WriteAllText(path, "x");
            // The metadata records the address and a creation time of now, so the first pass below
            // finds nothing expired.
            SharepointHelper.CreateMetadataFile(path, uri);
            var actionFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Fenvirex\Office\Documents\o1\actions\42";

            // The file was created just now, so the pass succeeds and leaves the file in place.
            Assert.True(SharepointHelper.RemoveExpiredFiles(Excel, true));
            Assert.True(File.Exists(path));

            // Rewrites the metadata with a creation time three days back, past the two-day limit,
            // so the next pass treats the document as expired.
            File.WriteAllText(path + ".asmeta", fastJSON.JSON.ToJSON(new { uri, created = DateTime.Now.AddDays(-3).ToString() }));
            Assert.True(SharepointHelper.RemoveExpiredFiles(Excel, true));
            Assert.False(File.Exists(path));
            // Once its only document is gone, the empty action folder is removed too.
            Assert.False(Directory.Exists(actionFolder));
        }

        [Fact]
        public async Task SaveFindsNameConflictsAndRenamesOrReplaces()
        {
            using (var s = new Service())
            {
                var existing = s.Server.Add("actiondocuments", new { name = "Report.xlsx", action = s.ActionId });
                // The explorer opens on the seeded action with Excel as the save type.
                // SetInitialAction loads that action's documents, which conflicts are checked
                // against.
                var vm = new DocumentExplorerViewModel(await s.SignedIn(), null, Excel, s.ActionId, null);
                var urls = new List<string>();
                vm.SaveToFenvirex += (url, type, file) => urls.Add(url);
                await vm.SetInitialAction();

                // The typed name has no extension. With the .xlsx save type it becomes
                // Report.xlsx, which already exists, so a conflict is listed and no save is raised
                // yet.
                await vm.PerformButtonAction("Report");
                Assert.Equal("Report.xlsx", vm.Conflicts.Single().Name);
                Assert.Empty(urls);
                // With Replace left false, the conflict is settled by a new document under the
                // next free name, Report (2). SaveToFenvirex receives that new document's address.
                await vm.ResolveNameConflicts();

                var created = s.Server.All("actiondocuments").Single(d => (string)d["name"] == "Report (2)");
                Assert.Equal(new[] { (string)created["sharepointUrl"] }, urls);

                await vm.PerformButtonAction("Report.xlsx");
                // Marking the conflict for replacement makes the save target the existing
                // document: its address is raised and no third document is created.
                vm.Conflicts.Single().Replace = true;
                await vm.ResolveNameConflicts();
                Assert.Equal((string)s.Server.Find("actiondocuments", existing)["sharepointUrl"], urls.Last());
                Assert.Equal(2, s.Server.All("actiondocuments").Count);
            }
        }

        [Fact]
        public async Task AttachmentsWithTakenNamesAreRenamedAndTheRestCopied()
        {
            using (var s = new Service())
            {
                // The existing a.pdf in the action means the first attachment's name is taken,
                // while b.pdf is free.
                s.Server.Add("actiondocuments", new { name = "a.pdf", action = s.ActionId });
                var email = s.Server.Add("emails", new { subject = "Claim" });
                foreach (var name in new[] { "a.pdf", "b.pdf" })
                {
                    // Each attachment is a one-byte file, which is where the fileSize 1 in the
                    // names below comes from.
                    s.Server.Add("emailattachments", new { displayName = name, email, file = s.Server.AddFile(name, new byte[] { 7 }) });
                }
                var api = await s.SignedIn();
                var attachments = await api.Resources.Attachments.GetAll(new Dictionary<string, string> { { "email", email } });
                var vm = new DocumentExplorerViewModel(api, attachments, s.ActionId);
                await vm.SetInitialAction();

                // An empty name is passed and the attachments keep their own names. Only a.pdf
                // conflicts.
                await vm.PerformButtonAction("");
                Assert.Equal("a.pdf", vm.Conflicts.Single().Name);
                // Resolving without Replace copies a.pdf as a (2).pdf and copies b.pdf under its
                // own name.
                await vm.ResolveNameConflicts();

                Assert.True(vm.Attachments.All(a => a.Success));
                // Each document is summarised as name, extension and size run together. The
                // pre-existing document shows as a.pdf0.
                var names = s.Server.All("actiondocuments").Select(d => (string)d["name"] + d["extension"] + d["fileSize"]);
                // Ordinal order puts "a (2).pdf1" first, because a space (0x20) sorts before a dot
                // (0x2E).
                Assert.Equal(new[] { "a (2).pdf1", "a.pdf0", "b.pdf1" }, names.OrderBy(n => n, StringComparer.Ordinal));
            }
        }

        [Fact]
        public async Task SearchResultsArePagedAndMoreAreAppended()
        {
            using (var s = new Service())
            {
                for (int i = 0; i < 25; i++)
                {
                    // Every name contains "Case", so all 25 actions match the search.
                    s.AddAction("Case " + i);
                }
                var vm = new DocumentExplorerViewModel(await s.SignedIn(), Excel);

                await vm.SearchActions("case");
                // Results come in pages of 20, so the first page holds 20 of the 25.
                Assert.Equal(20, vm.CurrentItem.Contents.Count);
                Assert.Equal("20 of 25 results", vm.ResultCountText);

                await vm.LoadMoreResultsAsync();
                // The second page appends the other 5. Counting distinct ids checks that no action
                // appears twice.
                Assert.Equal(25, vm.CurrentItem.Contents.OfType<ActionListViewModel>().Select(a => a.ActionId).Distinct().Count());
                Assert.Equal("25 of 25 results", vm.ResultCountText);
            }
        }

        [Fact]
        public async Task ActionSearchGoesOnAfterAFailedPageAndStopsOnCleanup()
        {
            using (var s = new Service())
            {
                for (int i = 0; i < 25; i++)
                {
                    s.AddAction("Case " + i);
                }
                var vm = new ActionExplorerViewModel(await s.SignedIn());
                // Not awaited. The search starts after a delay of about half a second and finishes
                // on the dispatcher, so Pump runs until the results appear.
                vm.SearchActions("case");
                Pump(() => vm.CurrentItem != null);
                Assert.Equal("20 of 25 results", vm.ResultCountText);

                // The service is out of reach for one page, then back.
                s.Server.Dispose();
                // While the server is down, the page fails and the count stays at 20 of 25.
                await vm.LoadMoreResultsAsync();
                Assert.Equal("20 of 25 results", vm.ResultCountText);
                s.Server.Start();
                // With the server back, the same page is fetched and appended.
                await vm.LoadMoreResultsAsync();
                Assert.Equal("25 of 25 results", vm.ResultCountText);

                // Closed within the half second after typing: the search does not run.
                var closed = new ActionExplorerViewModel(s.Api);
                closed.SearchActions("case");
                // Cleanup runs before the delay has passed.
                closed.Cleanup();
                // Pumps for a full second, longer than the delay, so a search still pending would
                // have run by now.
                Pump(() => false, 1);
                Assert.Null(closed.CurrentItem);
            }
        }

        [Fact]
        public async Task FileNotesOfAnActionAreListedAndCreated()
        {
            using (var s = new Service())
            {
                s.Server.Add("filenotes", new { text = "Opened", action = s.ActionId, source = "User" });
                s.Server.Add("filenotes", new { text = "Status changed", action = s.ActionId, source = "System" });
                var vm = new FileNoteListViewModel(await s.SignedIn());
                vm.SetAction(s.ActionId);

                await vm.LoadFileNotes();
                // Only the note whose source is User is listed; the System note is left out.
                Assert.Equal(new[] { "Opened" }, vm.FileNotes.Select(n => n.Text));

                // Starts a new note, which SaveFileNote then sends with the text set below.
                vm.CreateFileNote();
                vm.FileNoteText = "Called the client";
                await vm.SaveFileNote();

                // Saving ends the new-note state and adds the note to the list next to the earlier
                // one.
                Assert.False(vm.NewFileNote);
                Assert.Equal(2, vm.FileNotes.Count);
                // The header starts with the signed-in user's display name followed by a bullet.
                Assert.StartsWith("Ann Lee • ", vm.FileNotes.Single(n => n.Text == "Called the client").Header);
            }
        }

        [Fact]
        public async Task TimeRecordsOfAnActionAreListedAndCreated()
        {
            using (var s = new Service())
            {
                s.Server.Add("timerecordactivities", new { name = "Drafting" });
                s.Server.Add("rates", new { name = "Partner", rate = "300", includesTax = "F", isActive = "T" });
                var vm = new RecordsViewModel(await s.SignedIn());
                vm.SetAction(s.ActionId);
                await vm.LoadRecords();
                Assert.Empty(vm.Records);

                // CreateRecord also loads the activities and rates that the next two lines pick
                // from.
                Assert.True(await vm.CreateRecord());
                vm.SelectedActivity = vm.Activities.Single();
                vm.SelectedRate = vm.Rates.Single();
                vm.ShowBillable = true;
                vm.Description = "Drafted the claim";
                // ValidateTime turns "1,5h" into minutes: 1,5 hours, with a comma as the decimal
                // mark, is 90, as the record's Actual shows below.
                vm.Actual = vm.ValidateTime("1,5h");
                // A bare number is taken as minutes, so "60" stays 60.
                vm.Billable = vm.ValidateTime("60");
                Assert.True(await vm.SaveRecord());

                var record = vm.Records.Single();
                Assert.Equal(new[] { "Drafted the claim", "Drafting", "Partner", "90", "60" },
                    new[] { record.Description, record.Activity, record.Rate, record.Actual, record.Billable });
            }
        }

        [Fact]
        public async Task RelatedActionsAreThoseWhereAnAddressIsThePrimaryParticipant()
        {
            using (var s = new Service())
            {
                // Client is the primary participant type of the Litigation action type.
                var client = s.Server.Add("participanttypes", new { name = "Client" });
                var other = s.Server.Add("participanttypes", new { name = "Witness" });
                var type = s.Server.Add("actiontypes", new { name = "Litigation", primaryParticipantType = client });
                var claimant = s.Server.Add("participants", new { displayName = "Bob Smith", email = "bob@smith.example" });
                // The second action shares the same participant, but below only as a Witness.
                var secondAction = s.AddAction("Smith estate");
                s.Server.Set("actions", s.ActionId, new { actionType = type });
                s.Server.Set("actions", secondAction, new { actionType = type });
                s.Server.Add("actionparticipants", new { action = s.ActionId, participant = claimant, participantType = client });
                // Witness is not the primary type, so this action is not related through that
                // address.
                s.Server.Add("actionparticipants", new { action = secondAction, participant = claimant, participantType = other });
                var api = await s.SignedIn();

                // The first argument is the mail counterpart's address, then a list with the
                // signed-in user's address. Only actions where the first address belongs to the
                // primary participant come back.
                var actions = await api.GetRelatedActionListAsync("bob@smith.example", new List<string> { "ann@lee.example" }, null, null, CancellationToken.None);

                // As the Outlook add-in lists them.
                var action = new ActionListViewModel(actions.Single());
                // PrimaryParticipants shows the display name of the participant with the primary
                // type.
                Assert.Equal(new[] { s.ActionId, "Smith v Jones", "Bob Smith" }, new[] { action.ActionId, action.ActionName, action.PrimaryParticipants });
            }
        }
    }

    static class TaskExtensions
    {
        /// <summary>
        /// Waits at most ten seconds. If the delay wins, Assert.Same fails the test; otherwise the
        /// completed task is awaited again to return its result or rethrow its exception.
        /// </summary>
        public static async Task<T> TimeoutAfter<T>(this Task<T> task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(10000)));
            return await task;
        }
    }
}
