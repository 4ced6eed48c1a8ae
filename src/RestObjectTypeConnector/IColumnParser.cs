/*
 * Declares a column-value reader with two overloads: one reads a column from a JSON object,
 * optionally treating the column name as a path, the other from a name-to-value dictionary.
 */
using MFiles.Extensibility.ExternalObjectTypes;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Fenleno.RestDataProvider;

namespace Fenleno.RestObjectTypeConnector
{
	public interface IColumnParser
	{
		object GetColumnValue(JObject obj, ColumnDefinition column, bool colNameIsPath);
		object GetColumnValue(Dictionary<string, string> variables, ColumnDefinition column);
	}
}
