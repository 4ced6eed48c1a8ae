/*
 * Defines one configurable column, serialized through data contracts and edited in the vault
 * configuration editor, where only vault administrators may change each setting. Every property
 * carries its serialized name, order, label and default for that editor, and IsValid is the check
 * that rejects a column lacking a name or a type.
 */
using MFiles.VAF.Configuration;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.RestObjectTypeConnector.Configuration;

namespace Fenleno.RestObjectTypeConnector.Configuration
{
    [DataContract]
    public class ColumnDefinitionConfiguration
    {
        [DataMember(Order = 2, Name = "FromSource")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(DefaultValue = ColumnDataSource.FromBody, Label = "Column data source", HelpText = "Column data source.")]
        public ColumnDataSource FromSource { get; set; }

        [DataMember(Order = 3, Name = "Name")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = true, Label = "Column name", HelpText = "Name of column.")]
        public string Name { get; set; }

        /// <summary>
        /// The editor offers six type choices, but the stored value is plain text, and IsValid only
        /// checks that it is not blank, not that it is one of those options.
        /// </summary>
        [DataMember(Order = 4, Name = "Type")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(Label = "Column type", TypeEditor = "options", Options = "{selectOptions:[\"string\",\"int\",\"bool\",\"double\",\"DateTime\", \"array\"]}", HelpText = "Type of column.")]
        public string Type { get; set; }

        [DataMember(Order = 5, Name = "NameIsPath")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, DefaultValue = false, HideWhen = "", Label = "Use full JsonPath column path as column name", HelpText = "Use full JsonPath property path in name column. \nEq. use $.project.value expression to get property value from referenced project object. Use $.project.members[:].id expression to get ids of all project members from members array on project object.")]
        public bool NameIsPath { get; set; }

        /// <summary>
        /// Returns false when Name or Type is null, empty or whitespace, so Name "id" with Type " "
        /// fails; FromSource and NameIsPath are never checked.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrWhiteSpace(Name)) { return false; }
            if (string.IsNullOrWhiteSpace(Type)) { return false; }

            return true;
        }
    }
}
