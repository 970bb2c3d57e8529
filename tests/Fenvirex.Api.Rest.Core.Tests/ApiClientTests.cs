/*
 * Runs the REST client against an in-process ApiServer. Each test starts the server, points the
 * client's OAuth address at it through an environment variable and seeds one user. It then signs
 * in either through the browser flow that BrowserAuthHandler plays or by writing a server-issued
 * token straight into the client's TokenStore. The tests cover authorization and its change event,
 * linked resources, paging, insert, update and delete, files sent and fetched in parts, token
 * renewal shared by two clients, the signed-out case and error replies. Each test works in its own
 * token folder, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Fenvirex.Api.Rest.Core;
using Fenvirex.Api.Rest.Core.Interfaces;
using Fenvirex.Api.Rest.Windows.Desktop;
using Fenvirex.Stubs;
using Xunit;

namespace Fenvirex.Api.Rest.Core.Tests
{
    /// <summary>Plays the browser: follows the sign-in address to its redirect and returns the code.</summary>
    class BrowserAuthHandler : IOobAuthHandler
    {
        /// <summary>
        /// The request is made without following redirects so that the redirect's Location can be
        /// read. The code comes from the first code= pair of its query, unescaped, so a query of
        /// state=x&amp;code=a%2Fb gives a/b. A reply without a code= pair makes First throw.
        /// </summary>
        public async Task<string> GetAuthCode(string url)
        {
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                var reply = await http.GetAsync(url);
                var query = reply.Headers.Location.Query.TrimStart('?').Split('&');
                return Uri.UnescapeDataString(query.First(q => q.StartsWith("code=")).Substring(5));
            }
        }

        public void Cancel() { }
    }

    /// <summary>
    /// xUnit makes a new instance for every test, so the constructor and Dispose run around each
    /// one, and clientId, with TokenFolder built from it, is fresh for each test.
    /// </summary>
    public class ApiClientTests : IDisposable
    {
        readonly ApiServer server = new ApiServer();
        readonly string clientId = "test-" + Guid.NewGuid().ToString("N");

        public ApiClientTests()
        {
            server.Start();
            // Set before any client is built, so clients made in the test take the test server's
            // OAuth address from this setting.
            Environment.SetEnvironmentVariable(ApiClient.OAuthUrlSetting, server.OAuthUrl);
            server.Add("users", new { id = "u1", name = "Ann Lee" });
        }

        public void Dispose()
        {
            server.Dispose();
            // The recursive delete removes the stored token and any lock file. Directory.Delete
            // throws when the folder does not exist, so every test has to leave the folder in
            // place.
            Directory.Delete(TokenFolder, true);
        }

        string TokenFolder
        {
            // SignedInClient writes its token here, and the clients built by ApiClientFactory with
            // the same clientId are expected to read it from here.
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Fenvirex/Api/Rest/" + clientId + "/"; }
        }

        /// <summary>The client as ApiClientFactory builds it, its store holding a token of the server's.</summary>
        ApiClient SignedInClient()
        {
            // The token is written before the client is built, so the factory's client starts
            // signed in with the server's token and endpoint. Expiry takes the server's ExpiresIn,
            // which ExpiredToken_IsRenewedOnceUnderTheLock changes before calling this.
            var issued = server.IssueToken();
            new TokenStore(TokenFolder, Default.KeyFileName).Token = new ApiToken
            {
                AccessToken = issued.AccessToken, RefreshToken = issued.RefreshToken, Expiry = issued.ExpiresIn,
                Endpoint = issued.Endpoint, Issued = DateTime.Now, Valid = true
            };
            return new ApiClientFactory().BuildApiClient(clientId, "secret", null,
                new Dictionary<string, string> { { "User-Agent", "Fenvirex.Tests" } });
        }

        [Fact]
        public async Task Authorize_StoresTokenAndRaisesChangeOnceAuthorized()
        {
            var store = new TokenStore(TokenFolder, Default.KeyFileName);
            var client = new ApiClient(clientId, "secret", store, new BrowserAuthHandler(),
                "http://localhost:62420/fenvirexApiToken");
            // Stays null until the event fires. The handler records Authorized at the moment the
            // event is raised, so the asserts check that the state has already changed when
            // subscribers run.
            bool? authorizedWhenRaised = null;
            client.AuthorizationChanged += sender => authorizedWhenRaised = ((ApiClient)sender).Authorized;

            Assert.True(await client.Authorize());

            Assert.True(authorizedWhenRaised);
            Assert.Equal(server.ApiUrl, client.ApiEndpoint());
            Assert.Equal(server.ApiUrl, store.Token.Endpoint);
            var user = await client.Get("users", null, null, "/current");
            Assert.Equal("Ann Lee", (string)user.Resources.Single().name);

            // Resetting has to raise the event again, this time with Authorized false.
            await client.ResetAuthorization();
            Assert.False(client.Authorized);
            Assert.False(authorizedWhenRaised);
        }

        [Fact]
        public async Task Get_AttachesLinkedResources()
        {
            var action = server.Add("actions", new { name = "Smith v Jones" });
            server.Add("filenotes", new { text = "called", action });
            var client = SignedInClient();

            var reply = await client.Get("filenotes", new Dictionary<string, string> { { "include", "action" } });

            Assert.True(reply.Success);
            Assert.Equal("Smith v Jones", (string)reply.Resources.Single().action.name);
            Assert.Equal("Fenvirex.Tests", server.LastUserAgent);
        }

        [Fact]
        public async Task Paging_ReachesTheLastPage()
        {
            // Five records in pages of two come back as pages of 2, 2 and 1, so three pages. The
            // loop calls GetNextPage until Page reaches PageCount, and the names must come back in
            // the order they were added.
            for (var i = 0; i < 5; i++) server.Add("actions", new { name = "A" + i });
            var client = SignedInClient();

            var page = await client.Get("actions", new Dictionary<string, string> { { "pageSize", "2" } });
            var names = page.Resources.Select(r => (string)r.name).ToList();
            while (page.Paging.Page < page.Paging.PageCount)
            {
                page = await page.GetNextPage();
                names.AddRange(page.Resources.Select(r => (string)r.name));
            }

            Assert.Equal(3, page.Paging.PageCount);
            Assert.Equal(5, page.Paging.RecordCount);
            Assert.Equal(new[] { "A0", "A1", "A2", "A3", "A4" }, names);
        }

        [Fact]
        public async Task InsertUpdateDelete_ChangeTheStoredResource()
        {
            var client = SignedInClient();

            var created = await client.Insert("tasks", "{\"tasks\":{\"description\":\"draft\"}}");
            string id = created.Resources.Single().id;
            var updated = await client.Update("tasks", new[] { id }, "{\"tasks\":{\"description\":\"final\"}}");
            Assert.Equal("final", (string)updated.Resources.Single().description);
            Assert.Equal("final", (string)server.Find("tasks", id)["description"]);

            var deleted = await client.Delete("tasks", new[] { id });
            Assert.True(deleted.Success);
            Assert.Null(server.Find("tasks", id));
        }

        [Fact]
        public async Task File_GoesUpAndComesDownInParts()
        {
            // With parts of four bytes the server holds the six bytes abcdef as two parts, abcd
            // and ef.
            server.PartSize = 4;
            var client = SignedInClient();

            // The first part goes without an id, and the server's reply supplies the file id. The
            // second part names that id so that it joins the same file.
            var first = await client.InsertFile<dynamic>("files", Multipart("abcd"), "multipart/form-data; boundary=b", null,
                new Dictionary<string, string> { { "part_number", "1" }, { "part_count", "2" } });
            string id = first.Resources.Single().id;
            await client.InsertFile<dynamic>("files", Multipart("ef"), "multipart/form-data; boundary=b", id,
                new Dictionary<string, string> { { "part_number", "2" }, { "part_count", "2" } });
            Assert.Equal("abcdef", Encoding.ASCII.GetString(server.FileBytes(id)));

            // Asked for without part_number, the first part comes back as 206 Partial Content with
            // X-Part-Count 2; the second part is asked for by number.
            var part1 = await client.GetFile("files", id);
            var part2 = await client.GetFile("files", id, new Dictionary<string, string> { { "part_number", "2" } });
            Assert.Equal(HttpStatusCode.PartialContent, part1.StatusCode);
            Assert.Equal("2", part1.Headers.GetValues("X-Part-Count").Single());
            Assert.Equal("abcd" + "ef", await part1.Content.ReadAsStringAsync() + await part2.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// The boundary b matches the boundary=b given in each content type. The data sits between
        /// the part headers and the closing --b--.
        /// </summary>
        static byte[] Multipart(string data)
        {
            return Encoding.ASCII.GetBytes("--b\r\nContent-Disposition: form-data; name=\"file\"; filename=\"f.txt\"\r\n" +
                "Content-Type: application/oct-stream\r\n\r\n" + data + "\r\n--b--\r\n");
        }

        [Fact]
        public async Task ExpiredToken_IsRenewedOnceUnderTheLock()
        {
            // The stored token is issued with this shorter lifetime and later ones with 3600; the
            // test expects both clients to find the stored token due for renewal.
            server.ExpiresIn = 900;
            var client = SignedInClient();
            server.ExpiresIn = 3600;
            // A second client on the same store, as another program signed in on this machine.
            var other = new ApiClientFactory().BuildApiClient(clientId, "secret");

            // Both requests run at once on the shared store. The asserts require exactly one token
            // POST in the server log, so only one renewal for the two clients, and no lock file
            // left behind afterwards.
            var replies = await Task.WhenAll(client.Get("users"), other.Get("users"));

            Assert.All(replies, r => Assert.True(r.Success));
            Assert.Single(server.Log, l => l.StartsWith("POST /oauth/token"));
            Assert.False(File.Exists(TokenFolder + "tokenLock"));
        }

        [Fact]
        public async Task NoToken_IsNotAuthorizedAndSendsNothing()
        {
            // No token was ever written for this fresh clientId, so the client has none to send.
            var client = new ApiClientFactory().BuildApiClient(clientId, "secret");

            var reply = await client.Get("users");

            Assert.False(client.Authorized);
            Assert.False(reply.Success);
            // An empty log means the client stopped before making any request, including one to
            // the OAuth endpoint.
            Assert.Empty(server.Log);
            // Dispose deletes this folder and Directory.Delete throws when it is missing; no token
            // was saved in this test, so the folder is made here in case nothing else created it.
            Directory.CreateDirectory(TokenFolder);
        }

        [Fact]
        public async Task ErrorReply_IsParsedIntoErrors()
        {
            var client = SignedInClient();

            // The test expects the server to reject a filter ending in a dangling AND with status
            // 400. The reply's errors keep that status as the string "400", and ErrorsToString
            // includes Status:400.
            var reply = await client.Get("actions", new Dictionary<string, string> { { "filter", "name = 'a' AND" } });

            Assert.False(reply.Success);
            Assert.Equal("400", reply.Errors.Single().status);
            Assert.Contains("Status:400", reply.ErrorsToString());
        }
    }
}
