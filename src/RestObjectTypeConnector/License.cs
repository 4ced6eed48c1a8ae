/*
 * Adds issuer, beneficiary and identifier strings to the VAF license content so they are read from
 * the license JSON.
 */
using MFiles.VAF.Configuration;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace Fenleno.RestObjectTypeConnector
{
    public class License : LicenseContentBase
    {
        [DataMember]
        public string IssuedBy { get; set; }
        [DataMember]
        public string OnBehalfOf { get; set; }
        [DataMember]
        public string Guid { get; set; }
    }
}
