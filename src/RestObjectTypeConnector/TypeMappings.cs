/*
 * Maps column type names and CLR types to external object type column types and back, so values
 * can be described and converted consistently.
 */
using MFiles.Extensibility.ExternalObjectTypes;
using System;
using System.Collections.Generic;

namespace Fenleno.RestObjectTypeConnector
{
    internal static class TypeMappings
    {
        /// <summary>
        /// Keys are matched with the default case-sensitive comparer, so "DateTime" is found but
        /// "datetime" and "integer" are not.
        /// </summary>
        internal static readonly Dictionary<string, ColumnType> TypeNameToColumnType = new Dictionary<string, ColumnType>()
        {
            { "string", ColumnType.TYPE_SINGLE_LINE_TEXT },
            { "int", ColumnType.TYPE_INTEGER },
            { "bool", ColumnType.TYPE_BOOLEAN },
            { "double", ColumnType.TYPE_FLOAT },
            { "DateTime", ColumnType.TYPE_DATETIME },
            { "array", ColumnType.TYPE_ARRAY }
        };

        /// <summary>
        /// Only exact types match: typeof(long) or typeof(int?) are absent, and every array column
        /// is represented as string[].
        /// </summary>
        internal static readonly IDictionary<Type, ColumnType> TypeToColumnType = new Dictionary<Type, ColumnType>()
        {
            { typeof(string), ColumnType.TYPE_SINGLE_LINE_TEXT },
            { typeof(int), ColumnType.TYPE_INTEGER },
            { typeof(bool), ColumnType.TYPE_BOOLEAN },
            { typeof(double), ColumnType.TYPE_FLOAT },
            { typeof(DateTime), ColumnType.TYPE_DATETIME },
            { typeof(string[]), ColumnType.TYPE_ARRAY }
        };

        /// <summary>
        /// Inverse of TypeToColumnType, so a type round-trips, for example TYPE_ARRAY to string[]
        /// and back to TYPE_ARRAY.
        /// </summary>
        internal static readonly IDictionary<ColumnType, Type> ColumnTypeToType = new Dictionary<ColumnType, Type>()
        {
            { ColumnType.TYPE_SINGLE_LINE_TEXT, typeof(string) },
            { ColumnType.TYPE_INTEGER, typeof(int) },
            { ColumnType.TYPE_BOOLEAN, typeof(bool) },
            { ColumnType.TYPE_FLOAT, typeof(double) },
            { ColumnType.TYPE_DATETIME, typeof(DateTime) },
            { ColumnType.TYPE_ARRAY, typeof(string[]) }
        };
    }
}
