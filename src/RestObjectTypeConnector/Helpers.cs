using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fenleno.RestObjectTypeConnector.Configuration;

namespace Fenleno.RestObjectTypeConnector
{
    public static class Helpers
    {
        public static JObject ToObject(this Dictionary<string, object> dict) => JObject.FromObject(dict);
        public static bool TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            if (dictionary.ContainsKey(key))
                return false;

            dictionary.Add(key, value);
            return true;
        }
        public static bool IsArray(this Type type) =>
                        (type == typeof(string)) ?
                                false :
                                type?.GetInterfaces().Contains(typeof(IEnumerable)) ?? false;
        public static int Length(this IEnumerable arr)
        {
            var count = 0;
            if (arr == null)
            {
                return count;
            }

            foreach (var x in arr)
            {
                count++;
            }
            return count;
        }
    }
}
