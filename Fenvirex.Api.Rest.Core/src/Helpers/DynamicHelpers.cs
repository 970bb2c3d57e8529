/*
 * Turns parsed JSON dictionaries into ExpandoObjects, so callers can read members with dynamic
 * syntax. Conversion recurses through nested dictionaries and lists.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace Fenvirex.Api.Rest.Core.Helpers
{
    public static class DynamicHelpers
    {
        /// <summary>
        /// An ExpandoObject of the dictionary, nested objects and lists of objects converted too.
        /// </summary>
        public static dynamic ToDynamic(Dictionary<string, object> dictionary)
        {
            IDictionary<string, object> expando = new ExpandoObject();
            foreach (var pair in dictionary)
            {
                // A null dictionary makes the foreach throw NullReferenceException.
                expando.Add(pair.Key, Convert(pair.Value));
            }
            return expando;
        }

        private static object Convert(object value)
        {
            if (value is Dictionary<string, object> dictionary)
            {
                return ToDynamic(dictionary);
            }
            if (value is List<object> list)
            {
                // Lists become new lists with each element converted; any other value, null
                // included, is returned unchanged.
                return list.Select(Convert).ToList();
            }
            return value;
        }
    }
}
