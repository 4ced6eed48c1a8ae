/*
 * Enumerates two grant type options: client credentials and password.
 */
namespace Fenleno.RestObjectTypeConnector.Configuration.OAuth
{
	public enum GrantType
	{
		ClientCredentials,
		Password
	}
}
