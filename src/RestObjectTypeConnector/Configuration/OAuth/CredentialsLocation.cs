/*
 * Lists where credentials can be placed: request body or basic authentication header.
 */
namespace Fenleno.RestObjectTypeConnector.Configuration.OAuth
{
	public enum CredentialsLocation
	{
		RequestBody,
		BasicAuthHeader
	}
}
