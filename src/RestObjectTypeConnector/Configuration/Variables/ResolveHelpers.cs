using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.RestDataProviders;

namespace Fenleno.RestObjectTypeConnector.Configuration.Variables
{
    public static class ResolveHelpers
    {
        /// <summary>
        /// Dynamically resolve all variables in given url that are configured.
        /// Variable resolving is done based on referential relationship objects depended on base one.
        /// Referential relationship is defined using 'Parent Object Type' (object type of referential object) and 'Parent Relationship Property' (object property that points to referential object).
        /// Resolving is done from last to first configured variable.
        /// If no variables are configured or referential objects are avaliable in the vault an empty collection is returned.
        /// Otherwisse each object-variable pair is generated for each and every configured variable:
        ///
        /// Relationship configuration:
        ///
        /// Obj(ID:1, OT:1) -> Basic connector obj.
        /// Obj(ID:2, OT:2, Prop:1.value = 1, Prop:3.value = 7) -> Directly related to obj ID:1.
        /// Obj(ID:7, OT:5) -> Indirectly related to obj ID:2, whose Prop:3 refers to it.
        ///
        /// UrlVariables settings:
        ///
        /// varB = { ObjectType: 2, Parent Relationship Property: 1, Parent Relationship Direction: Direct}
        /// varA = { ObjectType: 5, Parent Relationship Property: 3, Parent Relationship Direction: Indirect}
        /// url = http://127.0.0.1:8888/api/v2/services/boardDesigns/@varA/boards/@varB;
        ///
        /// Variable resolving result:
        ///
        /// varB = Obj(ID:2) -> Object IDs that are used to refer from basic connector object.
        /// varA = Obj(ID:7) -> Object IDs that are used to refer from object configured to be referenced with varB.
        ///
        /// Finally url looks like: http://127.0.0.1:8888/api/v2/services/boardDesigns/{varA[Obj[2].ID]}/boards/{varB[Obj[1].ID]};
        /// </summary>
        public static IEnumerable<Dictionary<string, string>> ResolveUrlVariables(Vault vault, IEnumerable<UrlVariable> urlVariables)
        {
            // Return empty list if no variables are configured.
            if (vault == null || !urlVariables.Any()) return Enumerable.Empty<Dictionary<string, string>>();

            // urlVariables is enumerated several times (Any, Count, Last, Reverse), so a lazy
            // sequence is re-evaluated each time, and a null sequence throws at Any. Starting
            // objects come from the last variable's ObjectType; an ID of -1 finds no objects and
            // gives an empty result.
            Log.Verbose("Started resolving {UrlVariablesCount} URL variable(s).", urlVariables.Count());

            // Find connector object versions of highest level variable configured.
            var objVerExList = SearchObjVerExByObjTypeId(vault, urlVariables.Last().ObjectType.ID).ToList();

            // If no objects are found in the vault.
            // Return empty list.
            if (!objVerExList.Any()) return Enumerable.Empty<Dictionary<string, string>>();

            // Resolving URL variables for all objects returned.
            var result = new List<Dictionary<string, string>>();
            // Each starting object is resolved on its own; duplicates are removed only within one
            // start, so two starts reaching the same object give two combinations.
            foreach (var objVerEx in objVerExList)
            {
                // AsEnumerable makes this the LINQ Reverse, which yields a reversed sequence; on a
                // List the instance Reverse would reorder the configured list in place and return
                // nothing.
                result.AddRange(ResolveUrlVariablesForObjVerEx(objVerEx, urlVariables.AsEnumerable().Reverse()));
            }

            Log.Verbose("Finished resolving {UrlVariablesCount} URL variable(s). Found {UrlCombination} url variable combination(s).", urlVariables.Count(), result.Count);
            return result;
        }

        /// <summary>
        /// Walks one level per variable. Each round records the display ID of the current object
        /// under the variable's name, then moves on to the objects it references. An object with no
        /// reference for a variable ends its path, so a combination comes only from paths that find
        /// a reference for every variable, the last processed included. E.g. varB then varA from
        /// root 1: varB = display ID of 1, move to 2; varA = display ID of 2, move to 7; result
        /// {varB: 1, varA: 2}.
        /// </summary>
        private static IEnumerable<Dictionary<string, string>> ResolveUrlVariablesForObjVerEx(ObjVerEx objVerEx, IEnumerable<UrlVariable> urlVariables)
        {
            Log.Verbose("Started resolving URL variables for object {ObjVerStr}.", objVerEx.ToString());

            // Init data structures to hold the resolved object ID/URLVariable combinations.
            var resolved = new Dictionary<string, UrlVariableResolve>
            {
                {objVerEx.ToString(), new UrlVariableResolve(objVerEx)}
            };

            // Iterate through all URL variables in order of the item in the collection, i.e. lower level to higher level variables.
            foreach (var variable in urlVariables)
            {
                // Resolved objects from earlier iternations of this loop.
                var relResolved = CloneVariableDict(resolved);

                // Emtpy the return data as we should only have outputs for the previous iterations.
                resolved.Clear();

                // Iterate through the relationships found in the previous loop iteration. RelObjVer is here the objects with same level of relationship as
                // current variable. E.g. when handling Level2 variable (as in the Javadoc for this method), optimal RelObVer is Level3 object.
                foreach (var relKVP in relResolved)
                {
                    // Clone the variables of variables of the related objects link referencing version.
                    var variables = CloneDict(relKVP.Value.ObjectDictionary);

                    // Find referential objects based on URL
                    var variableReferences = variable.ParentRelationshipProperty != null && variable.ParentRelationshipProperty.ID != -1 ?
                        variable.GetVariableReferences(relKVP.Value.ObjVerEx).ToList() :
                        new List<ObjVerEx> { relKVP.Value.ObjVerEx };

                    // Process all found objects.
                    foreach (var refObjVerEx in variableReferences)
                    {                        
                        // Save object display id to correct variable id pair
                        variables[variable.VariableName] = relKVP.Value.ObjVerEx.Info.DisplayID;
                        // Keyed by object version string: when several paths reach the same
                        // object, the first path's values are kept and later ones dropped. The
                        // variables instance is shared by every reference from the same object;
                        // the next round clones before writing, so they do not interfere.
                        resolved.TryAdd(refObjVerEx.ToString(), new UrlVariableResolve(refObjVerEx, variables));
                    }
                }
            }

            Log.Verbose("Finished resolving URL variables for object {ObjVerStr}. Resolved variables for {CountObjects} related objects.", objVerEx.ToString(), resolved.Count);
            // One dictionary per distinct object in the final level; the objects themselves are
            // not returned.
            return resolved.Select(t => t.Value.ObjectDictionary);
        }

        /// <summary>
        /// Clone variable dictionary structure.
        /// </summary>
        /// <param name="original">Original dict</param>
        /// <returns>Cloned object</returns>
        private static Dictionary<string, UrlVariableResolve> CloneVariableDict(Dictionary<string, UrlVariableResolve> original)
        {
            var newDict = new Dictionary<string, UrlVariableResolve>();
            foreach (var entry in original)
            {
                // The inner dictionary is copied so writes in the next round leave earlier entries
                // untouched; the ObjVerEx is shared, not copied.
                var resolveStruct = new UrlVariableResolve(entry.Value.ObjVerEx) { ObjectDictionary = CloneDict(entry.Value.ObjectDictionary) };
                newDict.TryAdd(entry.Key, resolveStruct);
            }
            return newDict;
        }

        /// <summary>
        /// Clone simple dictionary
        /// </summary>
        /// <param name="original">Original dict</param>
        /// <returns>Cloned object</returns>
        private static Dictionary<string, string> CloneDict(Dictionary<string, string> original)
        {
            // Keys and values are strings, so this shallow copy is independent of the original.
            return original.ToDictionary(entry => entry.Key, entry => entry.Value);
        }

        /// <summary>
        /// Get all objects
        /// </summary>
        /// <param name="vault">Picked vault</param>
        /// <param name="objTypeId">Object type id</param>
        /// <param name="searchDeleted">Flag used to determine if deleted objects should be included in the search.</param>
        private static IEnumerable<ObjVerEx> SearchObjVerExByObjTypeId(Vault vault, int objTypeId, bool searchDeleted = false)
        {
            // If object type ID == -1 -> no object type is set to the referential variable.
            // Return empty collection.
            if (objTypeId == -1) return new List<ObjVerEx>();

            Log.Debug("Searching objects in vault for ObjectType {ObjTypeId}.", objTypeId);
            // Get all objects in the Vault bound to the selected object type.
            return new MFSearchBuilder(vault)
                .ObjType(objTypeId) // Search for objects in defined object type.
                .Deleted(searchDeleted) // Include searching for deleted objects.
                .FindEx(); // Find all and return extended versions of the objects.
        }
    }
}
