namespace Fenleno.RestDataProvider
{
    public class DatProviderXmlFormatSettings
    {
        public DatProviderXmlFormatSettings(string insertRootNode, string updateRootNode)
        {
            InsertRootNode = insertRootNode;
            UpdateRootNode = updateRootNode;
        }

        public string InsertRootNode { get; }

        public string UpdateRootNode { get; }
    }
}
