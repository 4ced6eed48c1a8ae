/*
 * Extends the name/value entry with pagination options: a flag marking the entry as the pagination
 * parameter, error handling and a page limit.
 */
namespace Fenleno.RestObjectTypeConnector.Configuration
{
    using MFiles.VAF.Configuration;
    using System.Runtime.Serialization;

    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class KeyValuePairWithPagination : KeyValuePair
    {
        /// <summary>
        /// Defaults to false; while it is false the editor hides the two settings below.
        /// </summary>
        [DataMember(Order = 3, Name = "IsPagination")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(Label = "Is pagination?", IsRequired = false, DefaultValue = false)]
        public bool IsPagination { get; set; }

        /// <summary>
        /// Defaults to true in both the editor and the initializer, and is hidden while
        /// IsPagination is false.
        /// </summary>
        [DataMember(Order = 4, Name = "PaginationContinueOnError")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfEditor(
            Label = "Stop pagination on HTTP error", 
            HelpText = "Stop pagination on encounter of first HTTP error status code (4xx and 5xx).",
            IsRequired = false, 
            DefaultValue = true, 
            HideWhen = ".parent._children{.key == 'IsPagination' && .value == false }")]
        public bool ContinueOnError { get; set; } = true;

        /// <summary>
        /// Upper bound on the page number to fetch, defaulting to 500 in both the editor and the
        /// initializer; shown only when IsPagination is true.
        /// </summary>
        [DataMember(Order = 5, Name = "PaginationMaxValue")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.ExternalRepositoryAdministrator)]
        [JsonConfIntegerEditor(
            Label = "Max page", 
            HelpText = " Max page number that can be fetched using pagination.",
            IsRequired = false, 
            DefaultValue = 500, 
            HideWhen = ".parent._children{.key == 'IsPagination' && .value == false }")]
        public int MaxPaginationValue { get; set; } = 500;
    }
}
