// Stand-in for the fastJSON library, which the package registry here does not serve. It holds only
// the members the project calls and hands the work on to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace fastJSON
{
    public sealed class JSONParameters
    {
        /// <summary>Writes "$type" members when true; this stand-in never writes them.</summary>
        public bool UseExtensions = true;
        public bool EnableAnonymousTypes = false;
    }

    public static class JSON
    {
        public static JSONParameters Parameters = new JSONParameters();

        public static string ToJSON(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>A list type asked of an object body gives an empty list.</summary>
        public static T ToObject<T>(string json)
        {
            var token = Read(json);
            if (token.Type == JTokenType.Object && typeof(IList).IsAssignableFrom(typeof(T)) && !typeof(T).IsArray)
            {
                return Activator.CreateInstance<T>();
            }
            return token.ToObject<T>();
        }

        /// <summary>Objects as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;, numbers as long or double.</summary>
        public static object Parse(string json)
        {
            return ToPlain(Read(json));
        }

        /// <summary>Members are read by name; an absent member reads as null.</summary>
        public static dynamic ToDynamic(this string json)
        {
            return Wrap(ToPlain(Read(json)));
        }

        /// <summary>Dates stay the strings they were written as.</summary>
        private static JToken Read(string json)
        {
            using (var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.ReadFrom(reader);
            }
        }

        private static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dictionary = new Dictionary<string, object>();
                    foreach (var property in ((JObject)token).Properties())
                    {
                        dictionary[property.Name] = ToPlain(property.Value);
                    }
                    return dictionary;
                case JTokenType.Array:
                    return token.Select(ToPlain).ToList();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }

        private static object Wrap(object value)
        {
            if (value is Dictionary<string, object> dictionary)
            {
                return new DynamicJson(dictionary);
            }
            return value;
        }

        private sealed class DynamicJson : DynamicObject
        {
            private readonly Dictionary<string, object> members;

            public DynamicJson(Dictionary<string, object> members)
            {
                this.members = members;
            }

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                members.TryGetValue(binder.Name, out result);
                result = Wrap(result);
                return true;
            }
        }
    }
}
