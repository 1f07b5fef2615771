using System.Collections.Generic;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Printing.Map;

/// <summary>
/// Lookup qui récupère les différentes valeurs qui pilotent l'UI pour la liste de formats d'impression (LookupPredefinedPrintingFormatsModule)
/// </summary>
public class LookupPredefinedPrintingFormatsModule : Lanlavik.Windows.Lookups.EnumLookupModule<LookupPredefinedPrintingFormatsModule, PredefinedPrintingFormats>
{
    /// <summary>
    /// Devrait renvoyer les valeurs a gérer avec un "YIELD RETURN" d'un enum
    /// </summary>
    /// <returns></returns>
    protected override System.Collections.Generic.IEnumerable<PredefinedPrintingFormats> LoadValues()
    {
        // Lists enum values 0 to 20 and assumes they are contiguous. A value added above 20 is not
        // shown unless this bound is raised.
        for(int i = 0 ; i < 21 ; ++i)
        {
            yield return (PredefinedPrintingFormats)i;
        }
    }
}
