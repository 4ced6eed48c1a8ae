using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Fenleno.RestDataProvider
{
    /// <summary>
    /// One item of a read response, with the URL variables of the request that gave it.
    /// </summary>
    public class ResponseData
    {
        public ResponseData(JObject body, Dictionary<string, string> urlVariables)
        {
            Body = body;
            UrlVariables = urlVariables;
        }

        public JObject Body { get; }

        public Dictionary<string, string> UrlVariables { get; }
    }
}
