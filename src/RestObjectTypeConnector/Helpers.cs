/*
 * Provides small extension helpers used across the connector. They convert dictionaries to JSON
 * objects, add to dictionaries without overwriting, test types and JSON tokens for array-ness or
 * emptiness, count enumerables, and read and write single string values in the vault's
 * configuration named-value storage under a given namespace. Both storage helpers turn every
 * exception into a false result.
 */
using MFilesAPI;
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
        /// <summary>
        /// Unlike Add, an existing key leaves the stored value untouched and returns false; only a
        /// null dictionary throws.
        /// </summary>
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
        /// <summary>
        /// String is excluded even though it implements IEnumerable, so typeof(List&lt;int&gt;)
        /// gives true and typeof(string) gives false; a null type gives false.
        /// </summary>
        public static bool IsArray(this Type type) =>
                        (type == typeof(string)) ?
                                false :
                                type?.GetInterfaces().Contains(typeof(IEnumerable)) ?? false;
        /// <summary>
        /// Counts by enumerating every element, so it works on any non-generic sequence; a null
        /// sequence counts as 0.
        /// </summary>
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
        /// <summary>
        /// Whitespace strings such as " " and values such as 0 or false are not empty; null tokens,
        /// JSON null, undefined, "", [] and {} are.
        /// </summary>
        public static bool IsEmpty(this JToken token) =>
                        token == null ||
                        token.Type == JTokenType.Null ||
                        token.Type == JTokenType.Undefined ||
                        (token.Type == JTokenType.String && token.ToString() == string.Empty) ||
                        ((token.Type == JTokenType.Array || token.Type == JTokenType.Object) && !token.HasValues);
        /// <summary>
        /// Reads one configuration named value from namespace ns; if the lookup throws or the
        /// stored value is not a string, the result is false with value null.
        /// </summary>
        public static bool TryGetValueFromNVS(this Vault vault, string key, out string value, string ns)
        {
            try
            {
                value = vault.NamedValueStorageOperations.GetNamedValues(vault, MFNamedValueType.MFConfigurationValue, ns)[key] as string;
                return value != null;
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }
        public static bool TrySetValueToNVS(this Vault vault, string key, string value, string ns)
        {
            try
            {
                // Builds a NamedValues holding only this one key before writing it to namespace
                // ns.
                var values = new NamedValues();
                values[key] = value;
                vault.NamedValueStorageOperations.SetNamedValues(vault, MFNamedValueType.MFConfigurationValue, ns, values);
                return true;
            }
            catch (Exception)
            {
                // Any failure from the storage call is reported as false rather than thrown.
                return false;
            }
        }
    }
}
