/*
 * A named string value, edited as a list entry in the configuration editor, that converts to a
 * generic key/value pair.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenleno.RestObjectTypeConnector.Configuration
{
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class KeyValuePair
    {
        [DataMember(Order = 1, Name = "Name")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(Label = "Name", IsRequired = true)]
        public string Name { get; set; }

        [DataMember(Order = 2, Name = "Value")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(Label = "Value", IsRequired = true)]
        public string Value { get; set; }

        /// <summary>
        /// Name becomes the key and Value the value; the generic KeyValuePair named here is told
        /// apart from this class by its type arguments.
        /// </summary>
        public KeyValuePair<string, string> ToKeyValuePair() => new KeyValuePair<string, string>(Name, Value);
    }
}
