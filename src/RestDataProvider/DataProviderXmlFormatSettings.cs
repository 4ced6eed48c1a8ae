/*
 * Holds the XML root element names that JSON items are wrapped in, one for insert and one for
 * update request bodies.
 */
namespace Fenleno.RestDataProvider
{
    public class DataProviderXmlFormatSettings
    {
        public DataProviderXmlFormatSettings(string insertRootNode, string updateRootNode)
        {
            InsertRootNode = insertRootNode;
            UpdateRootNode = updateRootNode;
        }

        public string InsertRootNode { get; }

        public string UpdateRootNode { get; }
    }
}
