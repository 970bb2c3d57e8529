// Stand-in of the practice-management service for tests and runs: the stored records, their links,
// the replies in the shape ApiResourceResponse parses, files in parts and document content.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Fenvirex.Stubs
{
    public partial class ApiServer
    {
        class Record
        {
            public string Id, Type, Org;
            public JObject Attrs = new JObject();
            public Dictionary<string, JToken> Links = new Dictionary<string, JToken>();
        }

        class FileEntry
        {
            public byte[][] Parts;
            public byte[] Bytes { get { return Parts.Where(p => p != null).SelectMany(p => p).ToArray(); } }
        }

        // resource:link=linkedResource,... for every resource the add-ins call.
        const string DefaultLinks = "users:participant=participants,division=divisions;divisions:participant=participants;" +
            "participants:;participanttypes:;actiontypes:primaryParticipantType=participanttypes;" +
            "actions:assignedTo=participants,actionType=actiontypes,primaryParticipants=participants;" +
            "actionparticipants:action=actions,participant=participants,participantType=participanttypes;" +
            "actionfolders:action=actions,parentFolder=actionfolders;actiondocuments:action=actions,folder=actionfolders;" +
            "emails:createdBy=participants;emailassociations:email=emails,action=actions,createdBy=participants;emailattachments:email=emails;" +
            "filenotes:action=actions;tasks:action=actions,assignee=participants,rate=rates;" +
            "timerecords:action=actions,rate=rates,activity=timerecordactivities;" +
            "timerecordactivities:;rates:;settings:;files:";

        static readonly string[] Reserved = { "filter", "search", "sort", "page", "pageSize", "include", "fields" };
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        readonly Dictionary<string, Dictionary<string, string>> linkTypes = new Dictionary<string, Dictionary<string, string>>();
        readonly Dictionary<string, List<Record>> records = new Dictionary<string, List<Record>>();
        readonly Dictionary<string, FileEntry> files = new Dictionary<string, FileEntry>();
        int lastId;

        // ---- seeding and read-back for tests and runs ----

        /// <summary>Stores a record (anonymous object or JObject) and returns its id. Keys naming a
        /// link ("action", "actionId") become links; an "id" given is kept.</summary>
        public string Add(string resource, object attributes)
        {
            lock (sync) return Insert(resource, ToJObject(attributes), null, false).Id;
        }

        /// <summary>Changes stored attributes and links as a PUT would.</summary>
        public void Set(string resource, string id, object attributes)
        {
            lock (sync) Apply(Find(resource, id, true), ToJObject(attributes));
        }

        /// <summary>The record as the service shows it (attributes, computed fields, "links"), or null.</summary>
        public JObject Find(string resource, string id)
        {
            lock (sync) { var r = Find(resource, id, false); return r == null ? null : Render(r); }
        }

        public List<JObject> All(string resource)
        {
            lock (sync) return Records(resource).Select(Render).ToList();
        }

        /// <summary>Stores {"resource": [objects], ...} as Add does for each object.</summary>
        public void Seed(string json)
        {
            foreach (var p in ParseJson(json).Properties())
                foreach (var o in p.Value is JArray ? p.Value.Children<JObject>().ToList() : new List<JObject> { (JObject)p.Value })
                    Add(p.Name, o);
        }

        /// <summary>Stores an uploaded file; the service keeps only its bytes, not the name.</summary>
        public string AddFile(string name, byte[] bytes)
        {
            lock (sync) return NewFile(bytes);
        }

        /// <summary>The bytes of a stored file (all parts received so far), or null.</summary>
        public byte[] FileBytes(string id)
        {
            lock (sync) { FileEntry f; return files.TryGetValue(id, out f) ? f.Bytes : null; }
        }

        /// <summary>The content served at a document's sharepointUrl.</summary>
        public byte[] DocumentContent(string documentId)
        {
            lock (sync) { var f = DocumentFile(Find("actiondocuments", documentId, true)); return f == null ? null : f.Bytes; }
        }

        public void SetDocumentContent(string documentId, byte[] bytes)
        {
            lock (sync) SetContent(Find("actiondocuments", documentId, true), bytes);
        }

        // ---- records ----

        static JObject ToJObject(object o)
        {
            return o as JObject ?? JObject.FromObject(o ?? new object());
        }

        static string Now() { return DateTime.UtcNow.ToString("u", Inv); }

        IEnumerable<Record> Records(string type)
        {
            List<Record> l;
            return records.TryGetValue(type, out l) ? l : Enumerable.Empty<Record>();
        }

        Record Find(string type, string id, bool mustExist)
        {
            var r = Records(type).FirstOrDefault(x => x.Id == id);
            if (r == null && mustExist) throw new ArgumentException("No " + type + " with id " + id);
            return r;
        }

        string NextId()
        {
            string id;
            do id = (++lastId).ToString(Inv); while (files.ContainsKey(id) || records.Values.Any(l => l.Any(r => r.Id == id)));
            return id;
        }

        string LinkType(string type, string name)
        {
            Dictionary<string, string> d;
            string t;
            return linkTypes.TryGetValue(type, out d) && d.TryGetValue(name, out t) ? t : null;
        }

        IEnumerable<string> LinkNames(Record r)
        {
            Dictionary<string, string> d;
            return (linkTypes.TryGetValue(r.Type, out d) ? d.Keys : Enumerable.Empty<string>()).Union(r.Links.Keys);
        }

        static List<string> LinkIds(Record r, string name)
        {
            JToken v;
            if (!r.Links.TryGetValue(name, out v) || v.Type == JTokenType.Null) return new List<string>();
            return v is JArray ? v.Select(x => (string)x).ToList() : new List<string> { (string)v };
        }

        static JToken LinkValue(JToken v)
        {
            if (v == null || v.Type == JTokenType.Null) return JValue.CreateNull();
            if (v is JObject) return LinkValue(v["data"] ?? v["id"]);
            if (v is JArray) return new JArray(v.Select(LinkValue).Where(x => x.Type != JTokenType.Null));
            var s = Convert.ToString(((JValue)v).Value, Inv);
            return string.IsNullOrEmpty(s) ? JValue.CreateNull() : new JValue(s);
        }

        /// <summary>Takes attributes and links from a body object: "attributes" is flattened,
        /// "relationships" and keys naming a link (also as xxxId) become links.</summary>
        void Apply(Record r, JObject o)
        {
            foreach (var p in o.Properties().ToList())
            {
                string n = p.Name, bare = n.EndsWith("Id") ? n.Substring(0, n.Length - 2) : null;
                var v = p.Value;
                if (n == "id" || (n == "type" && v.Type == JTokenType.String && (string)v == r.Type)) continue;
                if (n == "attributes" && v is JObject) Apply(r, (JObject)v);
                else if (n == "relationships" && v is JObject)
                    foreach (var l in ((JObject)v).Properties()) r.Links[l.Name] = LinkValue(l.Value);
                else if (LinkType(r.Type, n) != null) r.Links[n] = LinkValue(v);
                else if (bare != null && LinkType(r.Type, bare) != null) r.Links[bare] = LinkValue(v);
                else r.Attrs[n] = v.DeepClone();
            }
            if (r.Type != "actiondocuments") return;
            var name = (string)o["name"];
            if (name != null && o["extension"] == null && name.LastIndexOf('.') > 0)
            {
                r.Attrs["name"] = name.Substring(0, name.LastIndexOf('.'));
                r.Attrs["extension"] = name.Substring(name.LastIndexOf('.'));
            }
            // The source is an uploaded file ("fileId;name..."): the document gets a copy of it.
            var source = (string)o["source"];
            FileEntry from;
            if (source != null && files.TryGetValue(source.Split(';')[0], out from))
            {
                r.Attrs["file"] = NewFile(from.Bytes);
                r.Attrs["modifiedTimestamp"] = Now();
            }
        }

        Record Insert(string type, JObject o, string userId, bool fromApi)
        {
            var r = new Record { Type = type, Id = fromApi || o["id"] == null ? NextId() : (string)o["id"] };
            if (Find(type, r.Id, false) != null) throw new ArgumentException(type + " " + r.Id + " exists");
            Apply(r, o);
            var user = userId == null ? null : Find("users", userId, false);
            var participant = user == null ? null : LinkIds(user, "participant").FirstOrDefault();
            r.Org = user == null ? null : (string)user.Attrs["orgKey"];
            var now = Now();
            Default(r, "createdTimestamp", now);
            Default(r, "modifiedTimestamp", now);
            if (fromApi && user != null && LinkType(type, "createdBy") != null && !r.Links.ContainsKey("createdBy"))
                r.Links["createdBy"] = participant ?? userId;
            if (type == "actiondocuments")
            {
                Default(r, "status", "Current");
                Default(r, "isDeleted", "F");
                if (r.Attrs["file"] == null) r.Attrs["file"] = NewFile(new byte[0]);
            }
            if (type == "filenotes")
            {
                var p = participant == null ? null : Find("participants", participant, false);
                Default(r, "enteredTimestamp", now);
                Default(r, "enteredBy", p == null ? null : (string)p.Attrs["displayName"]);
                Default(r, "source", "User");
            }
            if (!records.ContainsKey(type)) records[type] = new List<Record>();
            records[type].Add(r);
            return r;
        }

        static void Default(Record r, string key, string value)
        {
            if (r.Attrs[key] == null) r.Attrs[key] = value;
        }

        JObject Render(Record r)
        {
            var o = new JObject { ["id"] = r.Id };
            foreach (var p in r.Attrs.Properties()) o[p.Name] = p.Value.DeepClone();
            var file = r.Attrs["file"] == null ? null : FileOf((string)r.Attrs["file"]);
            if (r.Type == "actiondocuments")
            {
                if (file != null) o["fileSize"] = file.Bytes.Length;
                if (o["sharepointUrl"] == null)
                    o["sharepointUrl"] = BaseUrl + "sp/t/t1/o/" + (r.Org ?? "o1") + "/a/" + (LinkIds(r, "action").FirstOrDefault() ?? "0") +
                        "/l/" + r.Id + "/addf/" + Uri.EscapeDataString((string)r.Attrs["name"] + (string)r.Attrs["extension"]);
            }
            if (r.Type == "emailattachments" && o["attachmentSize"] == null && file != null)
                o["attachmentSize"] = file.Bytes.Length.ToString(Inv);
            if (r.Type == "emails" && o["attachmentCount"] == null)
                o["attachmentCount"] = Records("emailattachments").Count(a => LinkIds(a, "email").Contains(r.Id));
            o["links"] = new JObject(LinkNames(r).Select(n => new JProperty(n, r.Links.ContainsKey(n) ? r.Links[n].DeepClone() : JValue.CreateNull())));
            return o;
        }

        // ---- replies ----

        Reply List(string res, Dictionary<string, string> q, string raw)
        {
            var rs = Records(res);
            var filter = Arg(q, "filter");
            if (!string.IsNullOrWhiteSpace(filter))
            {
                var f = FilterParser.Parse(filter, this);
                rs = rs.Where(f);
            }
            foreach (var kv in q.Where(kv => !Reserved.Contains(kv.Key) && !kv.Key.StartsWith("fields[")))
            {
                var path = kv.Key.EndsWith("_in") ? kv.Key.Substring(0, kv.Key.Length - 3) : kv.Key;
                var values = kv.Key.EndsWith("_in") ? FilterParser.SplitList(kv.Value) : new List<string> { kv.Value };
                rs = rs.Where(r => Resolve(r, path).Any(v => values.Any(x => Compare(v, x) == 0)));
            }
            var search = Arg(q, "search");
            if (!string.IsNullOrEmpty(search))
            {
                search = search.Replace("\\'", "'");
                rs = rs.Where(r => r.Attrs.Properties().Any(p => p.Name.IndexOf("name", StringComparison.OrdinalIgnoreCase) >= 0 &&
                    p.Value.Type == JTokenType.String && ((string)p.Value).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0));
            }
            var sort = Arg(q, "sort");
            if (!string.IsNullOrEmpty(sort))
            {
                IOrderedEnumerable<Record> sorted = null;
                foreach (var key in sort.Split(',').Select(k => k.Trim()).Where(k => k.Length > 0))
                {
                    var path = key.TrimStart('-');
                    Func<Record, string> by = r => Resolve(r, path).FirstOrDefault();
                    var cmp = Comparer<string>.Create(Compare);
                    sorted = sorted == null
                        ? (key[0] == '-' ? rs.OrderByDescending(by, cmp) : rs.OrderBy(by, cmp))
                        : (key[0] == '-' ? sorted.ThenByDescending(by, cmp) : sorted.ThenBy(by, cmp));
                }
                if (sorted != null) rs = sorted;
            }
            var all = rs.ToList();
            int size = PositiveInt(q, "pageSize", 100), page = PositiveInt(q, "page", 1);
            int pages = Math.Max(1, (all.Count + size - 1) / size);
            var items = all.Skip((page - 1) * size).Take(size).ToList();
            var root = new JObject { [res] = new JArray(items.Select(Render)) };
            Include(root, res, items, Arg(q, "include"));
            Func<int, JToken> pageUrl = n =>
            {
                if (n < 1 || n > pages) return JValue.CreateNull();
                int qi = raw.IndexOf('?');
                var kept = (qi < 0 ? "" : raw.Substring(qi + 1)).Split('&').Where(p => p.Length > 0 && !p.StartsWith("page="));
                return BaseUrl.TrimEnd('/') + (qi < 0 ? raw : raw.Substring(0, qi)) + "?" + string.Join("&", kept.Concat(new[] { "page=" + n }));
            };
            root["meta"] = new JObject { ["paging"] = new JObject { [res] = new JObject
            {
                ["recordCount"] = all.Count, ["pageCount"] = pages, ["page"] = page, ["pageSize"] = size,
                ["prevPage"] = pageUrl(page - 1), ["nextPage"] = pageUrl(page + 1)
            } } };
            return Json(200, root);
        }

        static int PositiveInt(Dictionary<string, string> q, string key, int fallback)
        {
            int v;
            var s = Arg(q, key);
            if (s == null) return fallback;
            if (!int.TryParse(s, out v) || v < 1) throw new FormatException(key + " must be a positive number: " + s);
            return v;
        }

        Reply GetById(string res, string id, Dictionary<string, string> q)
        {
            var found = Find(res, id, false);
            if (found == null) return Error(404, "Not Found", "No " + res + " with id " + id);
            var root = new JObject { [res] = Render(found) };
            Include(root, res, new List<Record> { found }, Arg(q, "include"));
            return Json(200, root);
        }

        /// <summary>Adds "linked" (records reached by each include path) and "links" (the type of
        /// every link name of every record type in the reply).</summary>
        void Include(JObject root, string res, List<Record> items, string include)
        {
            if (string.IsNullOrWhiteSpace(include)) return;
            var linked = new Dictionary<string, List<Record>>();
            foreach (var path in include.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                var current = items;
                foreach (var part in path.Split('.'))
                {
                    var next = new List<Record>();
                    foreach (var r in current)
                    {
                        var type = LinkType(r.Type, part);
                        if (type == null) continue;
                        foreach (var t in LinkIds(r, part).Select(i => Find(type, i, false)).Where(t => t != null))
                        {
                            next.Add(t);
                            if (type == res) continue;
                            if (!linked.ContainsKey(type)) linked[type] = new List<Record>();
                            if (!linked[type].Contains(t)) linked[type].Add(t);
                        }
                    }
                    current = next;
                }
            }
            root["linked"] = new JObject(linked.Select(kv => new JProperty(kv.Key, new JArray(kv.Value.Select(Render)))));
            var links = new JObject();
            foreach (var group in new[] { new KeyValuePair<string, List<Record>>(res, items) }.Concat(linked))
                foreach (var name in group.Value.SelectMany(LinkNames).Distinct())
                    links[group.Key + "." + name] = new JObject { ["type"] = LinkType(group.Key, name) };
            root["links"] = links;
        }

        Reply Create(string res, JObject body, string userId)
        {
            var payload = body["data"] ?? body[res];
            if (!(payload is JObject) && !(payload is JArray)) return Error(400, "Bad Request", "The body holds neither \"" + res + "\" nor \"data\"");
            var created = (payload is JArray ? payload.Children<JObject>().ToList() : new List<JObject> { (JObject)payload })
                .Select(o => Insert(res, o, userId, true)).ToList();
            return Json(201, new JObject { [res] = payload is JArray ? new JArray(created.Select(Render)) : (JToken)Render(created[0]) });
        }

        Reply Update(string res, string id, JObject body)
        {
            var r = Find(res, id, false);
            if (r == null) return Error(404, "Not Found", "No " + res + " with id " + id);
            var payload = body["data"] ?? body[res];
            if (payload is JArray) payload = payload.FirstOrDefault();
            if (!(payload is JObject)) return Error(400, "Bad Request", "The body holds neither \"" + res + "\" nor \"data\"");
            Apply(r, (JObject)payload);
            r.Attrs["modifiedTimestamp"] = Now();
            return Json(200, new JObject { [res] = Render(r) });
        }

        Reply Delete(string res, string id)
        {
            var r = Find(res, id, false);
            if (r == null) return Error(404, "Not Found", "No " + res + " with id " + id);
            records[res].Remove(r);
            return new Reply { Status = 204 };
        }

        // ---- files and document content ----

        string NewFile(byte[] bytes)
        {
            var id = NextId();
            files[id] = new FileEntry { Parts = new[] { bytes } };
            return id;
        }

        FileEntry FileOf(string id)
        {
            FileEntry f;
            return id != null && files.TryGetValue(id.Split(';')[0], out f) ? f : null;
        }

        FileEntry DocumentFile(Record doc)
        {
            return FileOf((string)doc.Attrs["file"]);
        }

        void SetContent(Record doc, byte[] bytes)
        {
            var f = DocumentFile(doc);
            if (f == null) doc.Attrs["file"] = NewFile(bytes);
            else f.Parts = new[] { bytes };
            doc.Attrs["modifiedTimestamp"] = Now();
        }

        Reply Files(string method, string id, Dictionary<string, string> q, byte[] body, string contentType)
        {
            if (method == "POST" && id == null)
            {
                int number = PositiveInt(q, "part_number", 1), count = PositiveInt(q, "part_count", 1);
                // The part's bytes: between the blank line after its headers and the next delimiter.
                var boundary = (contentType ?? "").Split(';').Select(s => s.Trim()).FirstOrDefault(s => s.StartsWith("boundary="));
                if (boundary == null) return Error(400, "Bad Request", "A multipart body with its boundary expected");
                var delimiter = Encoding.ASCII.GetBytes("--" + boundary.Substring(9));
                int start = IndexOf(body, delimiter, 0), headEnd = start < 0 ? -1 : IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                int end = headEnd < 0 ? -1 : IndexOf(body, Encoding.ASCII.GetBytes("\r\n").Concat(delimiter).ToArray(), headEnd + 4);
                if (end < 0) return Error(400, "Bad Request", "The multipart body has no complete part");
                var bytes = body.Skip(headEnd + 4).Take(end - headEnd - 4).ToArray();
                FileEntry f;
                var identifier = Arg(q, "identifier");
                if (identifier == null)
                {
                    identifier = NextId();
                    files[identifier] = f = new FileEntry { Parts = new byte[count][] };
                }
                else if (!files.TryGetValue(identifier, out f)) return Error(404, "Not Found", "No file with identifier " + identifier);
                if (number > f.Parts.Length) return Error(400, "Bad Request", "part_number " + number + " is past part_count " + f.Parts.Length);
                f.Parts[number - 1] = bytes;
                return Json(201, new JObject { ["files"] = new JObject { ["id"] = identifier } });
            }
            if (method == "GET" && id != null)
            {
                var f = FileOf(id);
                if (f == null) return Error(404, "Not Found", "No file with id " + id);
                var bytes = f.Bytes;
                var reply = new Reply { Status = 200, ContentType = "application/octet-stream", Body = bytes };
                if (bytes.Length > PartSize)
                {
                    int count = (bytes.Length + PartSize - 1) / PartSize, number = PositiveInt(q, "part_number", 1);
                    if (number > count) return Error(400, "Bad Request", "part_number " + number + " is past the part count " + count);
                    reply.Status = 206;
                    reply.Body = bytes.Skip((number - 1) * PartSize).Take(PartSize).ToArray();
                    reply.Headers["X-Part-Count"] = count.ToString(Inv);
                    reply.Headers["X-Part-Number"] = number.ToString(Inv);
                }
                return reply;
            }
            return Error(405, "Method Not Allowed", method + " on files");
        }

        static int IndexOf(byte[] hay, byte[] needle, int from)
        {
            for (int i = Math.Max(from, 0); i <= hay.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && hay[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }

        /// <summary>GET or PUT .../sp/t/&lt;tenant&gt;/o/&lt;org&gt;/a/&lt;action&gt;/l/&lt;document&gt;/addf/&lt;name&gt;: the document's content.</summary>
        Reply Sharepoint(string method, string[] seg, byte[] body)
        {
            lock (sync)
            {
                int l = Array.IndexOf(seg, "l");
                var doc = l > 0 && l + 1 < seg.Length ? Find("actiondocuments", seg[l + 1], false) : null;
                if (doc == null) return Error(404, "Not Found", "No document at " + string.Join("/", seg));
                if (method == "GET")
                {
                    var f = DocumentFile(doc);
                    return new Reply { Status = 200, ContentType = "application/octet-stream", Body = f == null ? new byte[0] : f.Bytes };
                }
                if (method != "PUT") return Error(405, "Method Not Allowed", method);
                SetContent(doc, body);
                return new Reply { Status = 204 };
            }
        }
    }
}
