/*
 * Lists the three body formats: JSON, XML and CSV.
 */
namespace Fenleno.RestDataProvider
{
    public enum DataFormat
    {
        Json,
        Xml,
        Csv
    }
}
