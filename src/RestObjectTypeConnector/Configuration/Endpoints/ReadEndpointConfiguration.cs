/*
 * Wraps ReadEndpointSettings for the read endpoint. CanExecute is kept out of serialization and
 * starts as true, so reading needs no switch in configuration.
 */
using System.Runtime.Serialization;
using Fenleno.RestObjectTypeConnector.Configuration.Variables;
using MFiles.VAF.Configuration;
namespace Fenleno.RestObjectTypeConnector.Configuration.Endpoints
{
    [DataContract]
    public class ReadEndpointConfiguration : Endpoint<ReadEndpointSettings>
    {
        /// <summary>
        /// Ignored by serialization, so configuration cannot turn it off. It stays at its initial
        /// true unless code sets it.
        /// </summary>
        [IgnoreDataMember]
        public override bool CanExecute { get; set; } = true;

        [DataMember(Order = 1, Name = "Settings")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrators)]
        [JsonConfEditor(Label = "Settings", IsRequired = true, Options = "{\"autoExpand\":true}")]
        public override ReadEndpointSettings Settings { get; set; } = new ReadEndpointSettings();

        [DataMember(Order = 3, Name = "Body")]
        [Security(
            ViewBy = SecurityAttribute.UserLevel.Administrators,
            ChangeBy = SecurityAttribute.UserLevel.SupportAndAdministrators)]
        [MultilineTextEditor(IsRequired = false, DefaultValue = "", Label = "HTTP Body", HelpText = "Optional HTTP body.", ShowWhen = ".parent._children{ .key == 'HttpMethod' && (.value == 'POST' || .value == 'PUT') }")]
        public string Body { get; set; } = "";
    } // class
} // namespace
