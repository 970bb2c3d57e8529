// Stand-in of the practice-management service for tests and runs: the "filter" expressions the
// add-ins send (=, <>, <, >, in (...), iin (...), IS NOT NULL, AND over dotted paths).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Fenvirex.Stubs
{
    public partial class ApiServer
    {
        /// <summary>The values a dotted path reaches from a record: "id", an attribute, or a link
        /// (its ids when last, else the linked records); null stands for a missing value.</summary>
        List<string> Resolve(Record r, string path)
        {
            var parts = path.Split('.');
            var current = new List<Record> { r };
            for (int i = 0; i < parts.Length; i++)
            {
                bool last = i == parts.Length - 1, idNext = i == parts.Length - 2 && parts[i + 1] == "id";
                var values = new List<string>();
                var next = new List<Record>();
                foreach (var rec in current)
                {
                    var type = LinkType(rec.Type, parts[i]);
                    if (parts[i] == "id") values.Add(rec.Id);
                    else if (type != null)
                    {
                        var ids = LinkIds(rec, parts[i]);
                        if (last || idNext) values.AddRange(ids.Count == 0 ? new string[] { null } : ids.ToArray());
                        else next.AddRange(ids.Select(x => Find(type, x, false)).Where(x => x != null));
                    }
                    else if (last)
                    {
                        var v = rec.Attrs[parts[i]];
                        values.Add(v == null || v.Type == JTokenType.Null ? null : v is JValue ? Convert.ToString(((JValue)v).Value, Inv) : v.ToString());
                    }
                }
                if (last || idNext) return values;
                current = next;
            }
            return new List<string>();
        }

        /// <summary>Numbers compare as numbers, other text ordinally; null sorts first.</summary>
        static int Compare(string a, string b)
        {
            double x, y;
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (double.TryParse(a, System.Globalization.NumberStyles.Float, Inv, out x) &&
                double.TryParse(b, System.Globalization.NumberStyles.Float, Inv, out y)) return x.CompareTo(y);
            return string.CompareOrdinal(a, b);
        }

        class FilterParser
        {
            readonly List<string> tokens = new List<string>();
            readonly List<bool> quoted = new List<bool>();
            static readonly Dictionary<string, Func<int, bool>> Tests = new Dictionary<string, Func<int, bool>>
            {
                { "=", c => c == 0 }, { "<>", c => c != 0 }, { "<", c => c < 0 }, { ">", c => c > 0 }
            };
            readonly ApiServer server;
            int pos;

            FilterParser(string text, ApiServer server)
            {
                this.server = server;
                for (int i = 0; i < text.Length;)
                {
                    char c = text[i];
                    if (char.IsWhiteSpace(c)) { i++; continue; }
                    if (c == '\'' || c == '"')
                    {
                        var sb = new StringBuilder();
                        for (i++; i < text.Length && text[i] != c; i++) sb.Append(text[i] == '\\' && i + 1 < text.Length ? text[++i] : text[i]);
                        if (i++ >= text.Length) throw new FormatException("Unclosed quote in filter: " + text);
                        Add(sb.ToString(), true);
                    }
                    else if ("(),".IndexOf(c) >= 0) { Add(c.ToString(), false); i++; }
                    else if ("=<>".IndexOf(c) >= 0)
                    {
                        int s = i;
                        while (i < text.Length && "=<>".IndexOf(text[i]) >= 0) i++;
                        Add(text.Substring(s, i - s), false);
                    }
                    else
                    {
                        int s = i;
                        while (i < text.Length && !char.IsWhiteSpace(text[i]) && "(),=<>'\"".IndexOf(text[i]) < 0) i++;
                        Add(text.Substring(s, i - s), false);
                    }
                }
            }

            void Add(string token, bool isQuoted) { tokens.Add(token); quoted.Add(isQuoted); }

            public static Func<Record, bool> Parse(string text, ApiServer server)
            {
                var p = new FilterParser(text, server);
                var f = p.And();
                if (p.pos < p.tokens.Count) throw new FormatException("Unexpected \"" + p.tokens[p.pos] + "\" in filter: " + text);
                return f;
            }

            /// <summary>"a","b,c" or 'a',b as a list of values.</summary>
            public static List<string> SplitList(string text)
            {
                var p = new FilterParser(text, null);
                return p.tokens.Where((t, i) => p.quoted[i] || t != ",").ToList();
            }

            bool Keyword(string word)
            {
                if (pos < tokens.Count && !quoted[pos] && string.Equals(tokens[pos], word, StringComparison.OrdinalIgnoreCase)) { pos++; return true; }
                return false;
            }

            string Next(string what)
            {
                if (pos >= tokens.Count) throw new FormatException("Filter ends where " + what + " was expected");
                return tokens[pos++];
            }

            void Expect(string token)
            {
                if (Next("\"" + token + "\"") != token) throw new FormatException("\"" + token + "\" expected in filter, found \"" + tokens[pos - 1] + "\"");
            }

            Func<Record, bool> And()
            {
                var f = Condition();
                while (Keyword("AND")) { var a = f; var b = Condition(); f = r => a(r) && b(r); }
                return f;
            }

            Func<Record, bool> Condition()
            {
                var path = Next("a field");
                var s = server;
                if (Keyword("IS"))
                {
                    if (!Keyword("NOT") || !Keyword("NULL")) throw new FormatException("NOT NULL expected after IS in filter");
                    return r => s.Resolve(r, path).Any(v => v != null);
                }
                bool ignoreCase = pos < tokens.Count && !quoted[pos] && string.Equals(tokens[pos], "iin", StringComparison.OrdinalIgnoreCase);
                if (Keyword("in") || Keyword("iin"))
                {
                    Expect("(");
                    var values = new List<string>();
                    while (!Keyword(")"))
                    {
                        if (values.Count > 0) Expect(",");
                        values.Add(Next("a value"));
                    }
                    Func<string, string, bool> eq = (a, b) => a != null && (ignoreCase ? string.Equals(a, b, StringComparison.OrdinalIgnoreCase) : Compare(a, b) == 0);
                    return r => s.Resolve(r, path).Any(v => values.Any(x => eq(v, x)));
                }
                var op = Next("an operator");
                var value = Next("a value");
                Func<int, bool> test;
                if (!Tests.TryGetValue(op, out test)) throw new FormatException("Unknown operator \"" + op + "\" in filter");
                return r => s.Resolve(r, path).Any(v => v != null && test(Compare(v, value)));
            }
        }
    }
}
