/*
 * Gives each test a fresh environment. It points ApplicationData at a new temp folder, seeds an
 * ApiServer with a user of organisation o1, its division, two settings and one action, starts the
 * server and sets ApiClient's OAuth address setting to it. SignedIn builds the api through
 * FenvirexApiFactory, reaches its private ApiClient and token store by reflection, puts a
 * server-issued token there and loads settings, so a test starts signed in without a browser.
 * Tests run one at a time because these environment variables are shared by the whole process.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Interfaces;
using Fenvirex.Office.Common.Api;
using Fenvirex.Office.Common.UI.Interfaces;
using Fenvirex.Stubs;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Fenvirex.Office.Common.Tests
{
    /// <summary>
    /// The service stand-in seeded with a signed-in user of organisation o1 and one action, and the
    /// api as FenvirexApiFactory builds it. ApplicationData is a new temp folder per test.
    /// </summary>
    class Service : IDisposable
    {
        public readonly ApiServer Server = new ApiServer();
        public FenvirexApi Api;
        public string UserId, ActionId;

        public Service()
        {
            // On Mono this moves ApplicationData, so each test's caches, tokens and logs start
            // empty.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "fenvirex-common-" + Guid.NewGuid().ToString("N")));
            var participant = Server.Add("participants", new { displayName = "Ann Lee", email = "ann@lee.example" });
            // The division's participant is what the api reports as the organisation name.
            var division = Server.Add("divisions", new { participant = Server.Add("participants", new { displayName = "Lee Legal" }) });
            UserId = Server.Add("users", new { orgKey = "o1", participant, division });
            // These two settings become ActionAlias and UseUtbms once the api loads its settings.
            Server.Add("settings", new { id = "action_alias", value = "Matter" });
            Server.Add("settings", new { id = "time_billing_utbms_ledes_codes_enabled", value = "T" });
            ActionId = AddAction("Smith v Jones");
            Server.Start();
            Environment.SetEnvironmentVariable(ApiClient.OAuthUrlSetting, Server.OAuthUrl);
        }

        public string AddAction(string name)
        {
            return Server.Add("actions", new { name, status = "Active", isDeleted = "F" });
        }

        /// <summary>
        /// The factory's api with a token of the stand-in in its token store, as after a sign-in.
        /// </summary>
        public async Task<FenvirexApi> SignedIn()
        {
            Api = new FenvirexApiFactory().BuildApiClient("Fenvirex.Office.Tests/1.0");
            // FenvirexApi holds its ApiClient in a private field, which Field finds by its type.
            var client = Field<ApiClient>(Api);
            var issued = Server.IssueToken();
            // The token is marked valid and issued now, so the first request needs no sign-in.
            Field<ITokenStore>(client).Token = new ApiToken
            {
                AccessToken = issued.AccessToken, RefreshToken = issued.RefreshToken, Expiry = issued.ExpiresIn,
                Endpoint = issued.Endpoint, Issued = DateTime.Now, Valid = true
            };
            // Loads the user and settings with that token, as a sign-in would.
            await Api.UpdateSettings();
            return Api;
        }

        static T Field<T>(object o)
        {
            // Returns the first non-public instance field whose declared type is exactly T. A
            // field declared as a subtype or interface of T does not match, and First throws if no
            // field does.
            return (T)o.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).First(f => f.FieldType == typeof(T)).GetValue(o);
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    class FileType : ISaveFileType
    {
        public string Name { get; set; }
        public string Extension { get; set; }
    }
}
