/*
 * Lists the two request locations a delta bound can be written to.
 */
namespace Fenleno.RestObjectTypeConnector.Configuration
{
	public enum HttpDataLocation
	{
		Query,
		Header
	}
}
