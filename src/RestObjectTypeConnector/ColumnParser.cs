/*
 * Reads a column value either from a JSON object, by turning the column name into a JSONPath
 * query, or from a flat name-to-string dictionary. For JSON, each matched token is converted to
 * the CLR type mapped from the column type and null results are dropped. The remaining matches are
 * then collapsed by type: strings are joined, string arrays are kept whole, and other types are
 * reduced to the first match.
 */
using MFiles.Extensibility.ExternalObjectTypes;
using MFiles.VAF.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Fenleno.RestDataProvider.Exceptions;

namespace Fenleno.RestObjectTypeConnector
{
    public class ColumnParser : IColumnParser
    {
        public object GetColumnValue(JObject obj, ColumnDefinition column, bool colNameIsPath)
        {
            if (column == null)
                return null;

            // A name such as "items.0.name" becomes "$.items[0].name", while names already
            // starting with "$" are used unchanged.
            var selectString = ToNewIndexingNotation(column.Name);

            if (string.IsNullOrEmpty(selectString))
                return null;

            Type type;
            // A column type with no entry, or a missing mapping table, leaves type null and ends
            // in a MappingException below.
            if (TypeMappings.ColumnTypeToType?.ContainsKey(column.Type) != true)
                type = null;
            else 
                type = TypeMappings.ColumnTypeToType[column.Type];

            if (type == null)
                throw new MappingException($"No mapping defined for column '{selectString}'.");

            var result = new List<object>();

            foreach (var item in obj.SelectTokens(selectString))
            {
                result.Add(GetValueAsType(item, type));
            }
            // Dropping nulls means empty or unconvertible tokens never reach the join or the
            // first-match choice.
            result = result.Where(r => r != null).ToList();

            if (typeof(string) == type)
            {
                // Matches "a" and "b" give "a;b", and no matches give an empty string rather than
                // null.
                return string.Join(";", result.Select(r => r.ToString()));
            }

            // This yields an object array whose elements are strings, not a string[].
            if (typeof(string[]) == type)
                return result.ToArray();

            // Returns null when nothing matched.
            return result.FirstOrDefault();
        }

        public object GetColumnValue(Dictionary<string, string> variables, ColumnDefinition column)
        {
            if (column == null)
                return null;
            // An unknown column name throws instead of returning null.
            if (!variables.ContainsKey(column.Name))
                throw new ArgumentOutOfRangeException(column.Name);
            return variables[column.Name];
        }

        /// <summary>
        /// Convert dot notation (.0) to brackets ([0]).
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string ToNewIndexingNotation(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return input;

            if (input.StartsWith("$"))
                return input;

            // The pattern only rewrites a word followed by a dot and digits, so "a.b" stays as it
            // is while "a.2" becomes "a[2]".
            const string match = @"(\w+)\.(\d+)", replace = @"$1[$2]";

            // Process input.
            string result = Regex.Replace(input, match, replace, RegexOptions.None, TimeSpan.FromSeconds(30.0));

            // The root prefix is added only to names that were rewritten here.
            return "$." + result;
        }

        private static object GetValueAsType(JToken item, Type type)
        {
            if (item == null || item.IsEmpty())
                return null;

            if (type == typeof(string) || type == typeof(string[]))
            {
                return item.ToObject<string>();
            }

            if (type == typeof(int))
            {
                return item.ToObject<int>();
            }

            if (type == typeof(bool))
            {
                return item.ToObject<bool>();
            }

            if (type == typeof(double))
            {
                return item.ToObject<double>();
            }

            if (type == typeof(DateTime))
            {
                return item.ToObject<DateTime>();
            }

            // Types outside this list yield null, which the caller then drops.
            return null;
        }
    }
}
