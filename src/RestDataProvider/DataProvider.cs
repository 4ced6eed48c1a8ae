using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Fenleno.RestDataProvider
{
    public abstract class DataProvider : IDisposable
    {
        public DataProviderEndpoints ReadEndpoints { get; protected set; }

        /// <summary>
        /// Reads all items of the read endpoints; false when a request failed.
        /// </summary>
        public abstract bool TryGetAll(out IEnumerable<ResponseData> items);

        /// <summary>
        /// Creates the item and returns its id.
        /// </summary>
        public abstract string Insert(JObject item);

        public abstract void Update(string id, JObject item);

        public abstract void Delete(string id);

        public abstract void Dispose();
    }
}
