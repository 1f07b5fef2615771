using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;

namespace Lanlavik.PV.Core.Map.Copy
{
    /// <summary>
    /// The variable mapping of the copy to a sheet: which variables of the destination's objects can take the value of an
    /// attribute of the (virtual) source objects, and the external names saved for them.
    /// </summary>
    public static class ExternalVarHelper
    {
        /// <summary>
        /// The cadastral plots' variables, in the order the cadastral plot rule writes them on a copied plot (the copy of
        /// the service is the one that applies a mapping).
        /// </summary>
        private static readonly string[] CadastralPlotVariables =
        {
            "VAR_CADASTRALPLOT_LOCALITY",
            "VAR_CADASTRALPLOT_SECTION",
            "VAR_CADASTRALPLOT_PLANNUMBER",
            "VAR_CADASTRALPLOT_AGREGADO",
            "VAR_CADASTRALPLOT_ZONE",
            "VAR_CADASTRALPLOT_USAGE",
            "VAR_CADASTRALPLOT_ENCLOSURE"
        };

        /// <summary>The codes of the variables the objects of a sheet of that kind can receive (none for most kinds).</summary>
        public static IEnumerable<string> GetAvailableVariables(SheetBusinessKindKind kind)
        {
            return kind == SheetBusinessKindKind.CadastralPlots ? CadastralPlotVariables : Enumerable.Empty<string>();
        }

        /// <summary>Clears the external names that the source's attributes do not hold.</summary>
        public static void ClearUnknownExternalVarNames(IEnumerable<ExternalVariableMapping> mappings, IEnumerable<ExternalVariable> externalVariables)
        {
            if (mappings == null)
                return;
            var names = new HashSet<string>((externalVariables ?? Enumerable.Empty<ExternalVariable>()).Select(item => item.Name));
            foreach (ExternalVariableMapping mapping in mappings.Where(item => item.ExternalVarName != null && !names.Contains(item.ExternalVarName)))
                mapping.ExternalVarName = null;
        }

        /// <summary>Gives each mapping the external name saved for its variable (the rows of variables not saved keep theirs).</summary>
        public static void AssignExternalVarNames(IEnumerable<ExternalVariableMapping> savedMappings, IEnumerable<ExternalVariableMapping> mappings)
        {
            if (savedMappings == null)
                return;
            Dictionary<string, ExternalVariableMapping> saved = savedMappings
                .Where(item => item.InternalVarCode != null)
                .GroupBy(item => item.InternalVarCode)
                .ToDictionary(group => group.Key, group => group.Last());
            foreach (ExternalVariableMapping mapping in mappings)
            {
                if (mapping.InternalVarCode != null && saved.TryGetValue(mapping.InternalVarCode, out ExternalVariableMapping savedMapping))
                    mapping.ExternalVarName = savedMapping.ExternalVarName;
            }
        }
    }
}
