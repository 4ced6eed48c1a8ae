/*
 * Declares the advanced connector settings that the VAF configuration editor shows and serializes.
 * These are a list of host names and a flag for trimming a trailing slash from endpoint URLs, each
 * tagged with the admin level allowed to view or change it.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenleno.RestObjectTypeConnector.Configuration
{
    [DataContract]
    [JsonConfEditor]
    public class AdvancedSettings
    {
        /// <summary>
        /// Initialized to an empty list, so a newly constructed instance never holds null here;
        /// only a system administrator may change it, while vault administrators may view it.
        /// </summary>
        [DataMember(Order = 1, Name = "TrustedHosts")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.SystemAdmin, ViewBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, Label = "Trusted hosts", ChildName = "Host", HelpText = "Trusted hosts.")]
        public List<string> TrustedHosts { get; set; } = new List<string>();

        /// <summary>
        /// Defaults to true both in the initializer and in the editor's DefaultValue; the property
        /// is virtual, so a subclass can override it.
        /// </summary>
        [DataMember(Order = 2, Name = "UrlRemoveTrailingSlash")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(DefaultValue = true, Label = "Remove trailing slash from endpoint URL", HelpText = "When configuring endpoint URLs remove trailing slash from the end of URL string. \nExample \"/url/resource/\" would sanitise to \"/url/resource\" if this option is set to true.")]
        public virtual bool UrlRemoveTrailingSlash { get; set; } = true;
    }
}
