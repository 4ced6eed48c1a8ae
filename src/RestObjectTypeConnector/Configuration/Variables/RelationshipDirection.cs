/*
 * Enumerates two relationship directions, direct and indirect, as plain values.
 */
namespace Fenleno.RestObjectTypeConnector.Configuration.Variables
{
	public enum RelationshipDirection
	{
		Direct,
		Indirect
	}
}
