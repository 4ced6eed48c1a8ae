/*
 * Pairs an endpoint's settings of type T with a flag saying whether the endpoint may be used.
 */
using System.Runtime.Serialization;

namespace Fenleno.RestObjectTypeConnector.Configuration.Endpoints
{
    [DataContract]
    public abstract class Endpoint<T> where T : EndpointSettingsBase
    {
        public abstract bool CanExecute { get; set; }

        public virtual T Settings { get; set; }
    }
}
