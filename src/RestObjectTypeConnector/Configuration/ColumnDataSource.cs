/*
 * Lists the two places a column's value can come from: body or URL.
 */
namespace Fenleno.RestObjectTypeConnector.Configuration
{
	public enum ColumnDataSource
	{
		FromBody,
		FromUrl
	}
}
