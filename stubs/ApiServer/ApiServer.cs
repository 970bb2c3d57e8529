// Stand-in of the practice-management service for tests and runs: an in-memory server on loopback
// with the sign-in (authorize, token), the REST resources, files in parts and document content.
// Nothing it returns is canned: replies are built from what was stored or computed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenvirex.Stubs
{
    /// <summary>A token pair as the token address hands it out.</summary>
    public class IssuedToken
    {
        public string AccessToken, RefreshToken, Endpoint;
        public int ExpiresIn;
    }

    public partial class ApiServer : IDisposable
    {
        class Token { public string UserId; public DateTime ExpiresUtc; }
        class Grant { public string UserId, RedirectUri; }
        class Reply { public int Status; public string ContentType, Location; public byte[] Body; public Dictionary<string, string> Headers = new Dictionary<string, string>(); }

        readonly object sync = new object();
        readonly Dictionary<string, Token> accessTokens = new Dictionary<string, Token>();
        readonly Dictionary<string, string> refreshTokens = new Dictionary<string, string>();
        readonly Dictionary<string, Grant> codes = new Dictionary<string, Grant>();
        readonly List<string> log = new List<string>();
        HttpListener listener;
        int port;

        /// <summary>Port 0 picks a free one on Start.</summary>
        public ApiServer(int port = 0)
        {
            this.port = port;
            foreach (var t in DefaultLinks.Split(';'))
            {
                var p = t.Split(':');
                linkTypes[p[0]] = p[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .ToDictionary(l => l.Split('=')[0], l => l.Split('=')[1]);
            }
        }

        public string BaseUrl { get { return "http://127.0.0.1:" + port + "/"; } }
        public string ApiUrl { get { return BaseUrl + "api"; } }
        public string OAuthUrl { get { return BaseUrl + "oauth"; } }

        /// <summary>Lifetime in seconds of access tokens issued from now on.</summary>
        public int ExpiresIn { get; set; } = 3600;
        /// <summary>Files larger than this are served in parts (206).</summary>
        public int PartSize { get; set; } = 5 * 1024 * 1024;

        public string LastUserAgent { get; private set; }
        /// <summary>"METHOD rawUrl" of every request served, in order.</summary>
        public List<string> Log { get { lock (log) return log.ToList(); } }

        public void Start()
        {
            if (listener != null) return;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            var l = listener;
            new Thread(() =>
            {
                while (l.IsListening)
                {
                    HttpListenerContext c;
                    try { c = l.GetContext(); } catch { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(c));
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            var l = listener;
            listener = null;
            if (l != null) try { l.Stop(); l.Close(); } catch { }
        }

        /// <summary>Issues a token pair for a user directly (null: the sign-in user).</summary>
        public IssuedToken IssueToken(string userId = null)
        {
            lock (sync) return NewToken(userId ?? SignInUser());
        }

        /// <summary>Runs the stand-in: ApiServer.exe [port] [seed.json]; prints its base URL, serves until killed.</summary>
        public static void Main(string[] args)
        {
            var server = new ApiServer(args.Length > 0 ? int.Parse(args[0]) : 0);
            if (args.Length > 1) server.Seed(File.ReadAllText(args[1]));
            server.Start();
            Console.WriteLine(server.BaseUrl);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
        }

        void Handle(HttpListenerContext c)
        {
            var req = c.Request;
            Reply r;
            try
            {
                var raw = req.RawUrl;
                int q = raw.IndexOf('?');
                var seg = (q < 0 ? raw : raw.Substring(0, q)).Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                var query = ParseQuery(q < 0 ? "" : raw.Substring(q + 1), false);
                byte[] body;
                using (var m = new MemoryStream()) { req.InputStream.CopyTo(m); body = m.ToArray(); }
                lock (log) log.Add(req.HttpMethod + " " + raw);
                if (seg[0] == "oauth" && seg.Length == 2) r = OAuth(req.HttpMethod, seg[1], query, body);
                else if (seg[0] == "sp") r = Sharepoint(req.HttpMethod, seg, body);
                else if (seg[0] == "api")
                {
                    LastUserAgent = req.UserAgent;
                    r = Api(req.HttpMethod, seg, query, body, req.Headers["Authorization"], req.ContentType, raw);
                }
                else r = Error(404, "Not Found", "No such address: " + raw);
            }
            catch (Exception e) { r = Error(500, "Internal Server Error", e.ToString()); }
            try
            {
                var res = c.Response;
                res.StatusCode = r.Status;
                foreach (var h in r.Headers) res.AddHeader(h.Key, h.Value);
                if (r.Location != null) res.RedirectLocation = r.Location;
                if (r.ContentType != null) res.ContentType = r.ContentType;
                var b = r.Body ?? new byte[0];
                res.ContentLength64 = b.Length;
                res.OutputStream.Write(b, 0, b.Length);
                res.Close();
            }
            catch { }
        }

        static Dictionary<string, string> ParseQuery(string s, bool form)
        {
            var d = new Dictionary<string, string>();
            foreach (var pair in s.Split('&').Where(p => p.Length > 0))
            {
                int i = pair.IndexOf('=');
                Func<string, string> dec = x => Uri.UnescapeDataString(form ? x.Replace('+', ' ') : x);
                d[dec(i < 0 ? pair : pair.Substring(0, i))] = i < 0 ? "" : dec(pair.Substring(i + 1));
            }
            return d;
        }

        static string Arg(Dictionary<string, string> d, string key)
        {
            string v;
            return d.TryGetValue(key, out v) ? v : null;
        }

        static Reply Json(int status, JToken body)
        {
            return new Reply { Status = status, ContentType = "application/json", Body = Encoding.UTF8.GetBytes(body.ToString(Formatting.None)) };
        }

        static Reply Error(int status, string title, string detail)
        {
            return Json(status, new JArray(new JObject
            {
                ["id"] = Guid.NewGuid().ToString(), ["status"] = status.ToString(),
                ["code"] = title.ToLowerInvariant().Replace(' ', '_'), ["title"] = title, ["detail"] = detail
            }));
        }

        static Reply OAuthError(string error, string description)
        {
            return Json(400, new JObject { ["error"] = error, ["error_description"] = description });
        }

        /// <summary>Dates stay text, as the service keeps them.</summary>
        static JObject ParseJson(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader) as JObject;
        }

        static string NewSecret() { return Guid.NewGuid().ToString("N"); }

        /// <summary>The authorize address signs in the first stored user.</summary>
        string SignInUser()
        {
            return Records("users").Select(u => u.Id).FirstOrDefault();
        }

        IssuedToken NewToken(string userId)
        {
            var t = new IssuedToken { AccessToken = NewSecret(), RefreshToken = NewSecret(), ExpiresIn = ExpiresIn, Endpoint = ApiUrl };
            accessTokens[t.AccessToken] = new Token { UserId = userId, ExpiresUtc = DateTime.UtcNow.AddSeconds(ExpiresIn) };
            refreshTokens[t.RefreshToken] = userId;
            return t;
        }

        Reply OAuth(string method, string action, Dictionary<string, string> q, byte[] body)
        {
            lock (sync)
            {
                if (action == "authorize" && method == "GET")
                {
                    var redirect = Arg(q, "redirect_uri");
                    if (string.IsNullOrEmpty(redirect) || Arg(q, "response_type") != "code")
                        return OAuthError("invalid_request", "response_type=code and redirect_uri are required");
                    var code = NewSecret();
                    // The code goes at once to the first stored user, with no sign-in page or
                    // consent step, unlike an OAuth 2.0 authorization server, which authenticates
                    // the user before it redirects; a state parameter, if one is sent, is also not
                    // handed back on the redirect, though OAuth 2.0 returns it.
                    codes[code] = new Grant { UserId = SignInUser(), RedirectUri = redirect };
                    return new Reply { Status = 302, Location = redirect + "?code=" + code };
                }
                if (action != "token" || method != "POST") return OAuthError("invalid_request", "Unknown address: " + method + " " + action);
                var f = ParseQuery(Encoding.UTF8.GetString(body), true);
                string userId;
                switch (Arg(f, "grant_type"))
                {
                    case "authorization_code":
                        Grant g;
                        var code = Arg(f, "code") ?? "";
                        if (!codes.TryGetValue(code, out g)) return OAuthError("invalid_grant", "Unknown or used code");
                        if (g.RedirectUri != Arg(f, "redirect_uri")) return OAuthError("invalid_grant", "redirect_uri differs from the authorize request");
                        codes.Remove(code);
                        userId = g.UserId;
                        break;
                    case "refresh_token":
                        var rt = Arg(f, "refresh_token") ?? "";
                        if (!refreshTokens.TryGetValue(rt, out userId)) return OAuthError("invalid_grant", "Unknown or used refresh token");
                        refreshTokens.Remove(rt);
                        break;
                    default:
                        return OAuthError("unsupported_grant_type", "grant_type must be authorization_code or refresh_token");
                }
                var t = NewToken(userId);
                return Json(200, new JObject
                {
                    ["access_token"] = t.AccessToken, ["refresh_token"] = t.RefreshToken, ["expires_in"] = t.ExpiresIn,
                    ["token_type"] = "Bearer", ["endpoint"] = t.Endpoint
                });
            }
        }

        Reply Api(string method, string[] seg, Dictionary<string, string> q, byte[] body, string authorization, string contentType, string raw)
        {
            lock (sync)
            {
                Token token = null;
                var bearer = authorization != null && authorization.StartsWith("Bearer ") ? authorization.Substring(7).Trim() : null;
                if (bearer == null || !accessTokens.TryGetValue(bearer, out token) || token.ExpiresUtc <= DateTime.UtcNow)
                {
                    return Json(401, new JArray(new JObject
                    {
                        ["status"] = "401", ["title"] = "Unauthorized",
                        ["detail"] = bearer == null ? "No access token" : token == null ? "Unknown access token" : "Access token expired"
                    }));
                }
                if (seg.Length < 2) return Error(404, "Not Found", "No resource named");
                var res = seg[1];
                var id = seg.Length > 2 ? seg[2] : null;
                if (!linkTypes.ContainsKey(res) && !records.ContainsKey(res)) return Error(404, "Not Found", "Unknown resource " + res);
                if (res == "files") return Files(method, id, q, body, contentType);
                if (res == "users" && id == "current")
                {
                    id = token.UserId;
                    if (id == null) return Error(404, "Not Found", "The token names no user");
                }
                JObject json = null;
                if (method == "POST" || method == "PUT")
                {
                    try { json = ParseJson(Encoding.UTF8.GetString(body)); } catch (JsonException) { }
                    if (json == null) return Error(400, "Bad Request", "The body is no JSON object");
                }
                try
                {
                    switch (method)
                    {
                        case "GET": return id == null ? List(res, q, raw) : GetById(res, id, q);
                        case "POST": return id == null ? Create(res, json, token.UserId) : Error(405, "Method Not Allowed", "POST to an id");
                        case "PUT": return id == null ? Error(405, "Method Not Allowed", "PUT without an id") : Update(res, id, json);
                        case "DELETE": return id == null ? Error(405, "Method Not Allowed", "DELETE without an id") : Delete(res, id);
                    }
                }
                catch (FormatException e) { return Error(400, "Bad Request", e.Message); }
                return Error(405, "Method Not Allowed", method);
            }
        }
    }
}
