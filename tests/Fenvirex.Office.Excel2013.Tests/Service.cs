using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Interfaces;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.Helpers;
using Fenvirex.Office.Common.Ribbon;
using Fenvirex.Stubs;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Fenvirex.Office.AddIn.Tests
{
    /// <summary>
    /// Shared by the Excel and PowerPoint add-in tests: the service stand-in with a user of
    /// organisation o1, an action and one document of it, and a new ApplicationData per test.
    /// </summary>
    class Service : IDisposable
    {
        public readonly ApiServer Server = new ApiServer();
        public readonly string ActionId, DocumentId, VersionFileId;

        public Service(string extension)
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "fenvirex-addin-" + Guid.NewGuid().ToString("N")));
            var participant = Server.Add("participants", new { displayName = "Ann Lee" });
            var division = Server.Add("divisions", new { participant = Server.Add("participants", new { displayName = "Lee Legal" }) });
            Server.Add("users", new { orgKey = "o1", participant, division });
            ActionId = Server.Add("actions", new { name = "Smith v Jones", status = "Active" });
            DocumentId = AddDocument("Budget", extension);
            Server.SetDocumentContent(DocumentId, Bytes("v1"));
            Server.Start();
            Environment.SetEnvironmentVariable(ApiClient.OAuthUrlSetting, Server.OAuthUrl);
            // The add-in's version file is served as a document's content, empty until a test sets it.
            VersionFileId = Server.Add("actiondocuments", new { name = "versionInfo", extension = ".json" });
            Environment.SetEnvironmentVariable(VersionCheck.VersionUrlSetting, Url(VersionFileId));
        }

        public string AddDocument(string name, string extension)
        {
            return Server.Add("actiondocuments", new { name, extension, action = ActionId });
        }

        public string Url(string documentId)
        {
            return (string)Server.Find("actiondocuments", documentId)["sharepointUrl"];
        }

        public static byte[] Bytes(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// Signed in, the document opened from the service as FileOpDialog(Open) does it.
        /// </summary>
        public async Task OpenDocument(FenvirexRibbonViewModel vm, string documentId)
        {
            await Started(vm);
            await SignIn(vm);
            OnUiThread(() => new FileOpDialog(vm, FileOpType.Open, null, new Uri(Url(documentId))).ShowDialog());
        }

        /// <summary>
        /// Puts a token of the stand-in in the add-in's token store, as a sign-in does, and loads
        /// the user and settings.
        /// </summary>
        public async Task<FenvirexApi> SignIn(FenvirexRibbonViewModel vm)
        {
            var api = Field<FenvirexApi>(vm);
            var issued = Server.IssueToken();
            Field<ITokenStore>(Field<ApiClient>(api)).Token = new ApiToken
            {
                AccessToken = issued.AccessToken, RefreshToken = issued.RefreshToken, Expiry = issued.ExpiresIn,
                Endpoint = issued.Endpoint, Issued = DateTime.Now, Valid = true
            };
            await api.UpdateSettings();
            return api;
        }

        public static T Field<T>(object o)
        {
            return (T)o.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).First(f => typeof(T).IsAssignableFrom(f.FieldType)).GetValue(o);
        }

        /// <summary>
        /// What the explorer's SaveToFenvirex hands the ribbon's view model once it has created the
        /// new document.
        /// </summary>
        public static void SaveToFenvirex(FenvirexRibbonViewModel vm, string url, object type, object file)
        {
            typeof(FenvirexRibbonViewModel).GetMethod("vm_SaveToFenvirex", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(vm, new[] { url, type, file });
        }

        static readonly BlockingCollection<Action> uiWork = new BlockingCollection<Action>();

        static Service()
        {
            var ui = new Thread(() =>
            {
                foreach (var work in uiWork.GetConsumingEnumerable()) work();
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
        }

        /// <summary>
        /// Runs host code on one thread kept for it, as on Office's UI thread, where the dialogs'
        /// awaits resume in their message loop.
        /// </summary>
        public static void OnUiThread(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                uiWork.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) throw new Exception("On the UI thread", error);
        }

        /// <summary>
        /// The add-in's start ends when its version check has: then the ribbon leaves "Loading".
        /// </summary>
        public static async Task Started(FenvirexRibbonViewModel vm)
        {
            for (int i = 0; i < 1200 && !vm.Initialized; i++)
            {
                await Task.Delay(50);
            }
            Assert.True(vm.Initialized);
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
