/*
 * Describes one configured URL placeholder: its name without the '@', the object type to search,
 * and the property and direction used to follow references from an object. GetVariableReferences
 * walks that property from a given object version. UrlVariableResolve pairs an object version with
 * the variable-name-to-display-ID map built up to that level. ResolveHelpers creates one such
 * entry for each object reached at each level.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Fenleno.RestObjectTypeConnector.Configuration.Variables
{
    public class UrlVariable
    {
        [DataMember(Order = 1, Name = "VariableName")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = true, Label = "Variable name", HelpText = "Name of variable in URL." +
            "\nNOTE: You dont need to distinguish variable identifier '@' eg. for variable in URL called '@someVariable' you would just type 'someVariable'.")]
        public string VariableName { get; set; }

        /// <summary>
        /// ResolveHelpers searches the vault only by the last configured variable's object type; an
        /// ID of -1 yields no objects and therefore no combinations.
        /// </summary>
        [MFObjType(Required = true, AllowEmpty = false)]
        [DataMember(Order = 2, Name = "ObjectType")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = true, Label = "Object type", HelpText = "Object type of child object.")]
        public MFIdentifier ObjectType { get; set; }

        [DataMember(Order = 3, Name = "ParentRelationshipDirection")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(Label = "Parent relationship direction", DefaultValue = RelationshipDirection.Direct,
            HelpText = "Relationship of parent object to the child object. " +
                       "\nDirect - property that points to parent is directly connected to the child object. " +
                       "\nIndirect - property that points to parent is not directly connected to the child object.")]
        public RelationshipDirection ParentRelationshipDirection { get; set; }

        /// <summary>
        /// May be left empty. When it is null or has ID -1, ResolveHelpers skips
        /// GetVariableReferences and carries the current object unchanged to the next variable.
        /// </summary>
        [MFPropertyDef(AllowEmpty = true)]
        [DataMember(Order = 4, Name = "ParentRelationshipProperty")]
        [Security(ChangeBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditor(IsRequired = false, Label = "Parent relationship property", HelpText = "Property that links to parent object.")]
        public MFIdentifier ParentRelationshipProperty { get; set; }

        /// <summary>
        /// Returns referers found on given object versions property for given variable rule.
        /// </summary>
        /// <param name="objVerEx">Object version from which</param>
        public IEnumerable<ObjVerEx> GetVariableReferences(ObjVerEx objVerEx)
        {
            // Uses ParentRelationshipProperty.ID, so the property must be set; ResolveHelpers
            // checks this before calling. Any value other than Direct or Indirect throws
            // ArgumentOutOfRangeException.
            switch (ParentRelationshipDirection)
            {
                case RelationshipDirection.Direct:
                    return objVerEx.GetDirectReferences(ParentRelationshipProperty.ID, false, true);
                case RelationshipDirection.Indirect:
                    return objVerEx.GetIndirectReferences(ParentRelationshipProperty.ID, false, true);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    public class UrlVariableResolve
    {
        /// <summary>
        /// The object from which the next variable's references are followed.
        /// </summary>
        public ObjVerEx ObjVerEx;
        /// <summary>
        /// Maps a variable name to the DisplayID of the object that resolved it.
        /// </summary>
        public Dictionary<string, string> ObjectDictionary;

        /// <summary>
        /// Starts with an empty map; ResolveHelpers uses this form for the root object it begins
        /// from.
        /// </summary>
        public UrlVariableResolve(ObjVerEx objVerEx)
        {
            ObjVerEx = objVerEx;
            ObjectDictionary = new Dictionary<string, string>();
        }

        /// <summary>
        /// Keeps the given dictionary itself rather than a copy, so entries built from one
        /// dictionary share it.
        /// </summary>
        public UrlVariableResolve(ObjVerEx objVerEx, Dictionary<string, string> objectDictionary)
        {
            ObjVerEx = objVerEx;
            ObjectDictionary = objectDictionary;
        }
    }
}
