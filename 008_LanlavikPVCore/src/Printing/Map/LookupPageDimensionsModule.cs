using System.Collections.Generic;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Printing.Map;

/// <summary>
/// Lookup qui récupère les différentes valeurs qui pilotent l'UI pour les modes d'impression sur le module de l'impression cartographique (LookupPageDimensionsModule)
/// </summary>
public class LookupPageDimensionsModule : Lanlavik.Windows.Lookups.EnumLookupModule<LookupPageDimensionsModule, PageDimensions>
{
    /// <summary>
    /// Devrait renvoyer les valeurs a gérer avec un "YIELD RETURN" d'un enum
    /// </summary>
    /// <returns></returns>
    protected override System.Collections.Generic.IEnumerable<PageDimensions> LoadValues()
    {
        // Entries are listed in this order, with Custom last.
        yield return PageDimensions.A4_P;
        yield return PageDimensions.A4_L;
        yield return PageDimensions.A3_P;
        yield return PageDimensions.A3_L;
        yield return PageDimensions.Custom;
    }
}
