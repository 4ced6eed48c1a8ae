namespace Fenleno.RestObjectTypeConnector
{
    /// <summary>
    /// Namespaces for naming variables, properties, etc.
    /// </summary>
    public static class NvsNamespaces
    {
        public const string Base = "Fenleno.RestObjectTypeConnector.VaultApplication";
        public const string Logging = "Fenleno.RestObjectTypeConnector.Logging";
    }
}
