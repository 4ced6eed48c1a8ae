/*
 * Wraps UpdateEndpointSettings behind a switch that turns updating on. The settings appear in the
 * editor only while that switch is on.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.RestObjectTypeConnector.Configuration.Endpoints
{
    [DataContract]
    public class UpdateEndpointConfiguration : Endpoint<UpdateEndpointSettings>
    {
        /// <summary>
        /// Serialized as CanUpdate, which is the key the ShowWhen expression on Settings tests.
        /// Defaults to false.
        /// </summary>
        [DataMember(Order = 0, Name = "CanUpdate")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrators)]
        [JsonConfEditor(IsRequired = false, DefaultValue = false, Label = "Is supported?", HelpText = "Controls whether objects can be updated using this connection.")]
        public override bool CanExecute { get; set; } = false;

        [DataMember(Order = 1, Name = "Settings")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.Administrators)]
        [JsonConfEditor(Label = "Settings", IsRequired = false, Options = "{\"autoExpand\":true}", Hidden = true, ShowWhen = ".parent._children{.key == 'CanUpdate' && .value == true }")]
        public override UpdateEndpointSettings Settings { get; set; } = new UpdateEndpointSettings();
    }
}
