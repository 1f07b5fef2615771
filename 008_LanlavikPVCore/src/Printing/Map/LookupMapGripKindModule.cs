using System.Collections.Generic;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Printing.Map;

/// <summary>
/// Permet de stocker les paramètres nécessaires pour charger la lookup LookupMapGripKindModule
/// </summary>
public class LookupMapGripKindParams
{
    /// <summary>
    /// Impression d'écran disponible
    /// </summary>
    public bool PrintScreenAvailable { get; set; } = true;

    /// <summary>
    /// Impression de zones disponible
    /// </summary>
    public bool PrintingZonesAvailable { get; set; } = true;
}

/// <summary>
/// Lookup qui récupère les différentes valeurs qui pilotent l'UI pour la liste de modes d'impression (LookupMapGripKindModule)
/// </summary>
public class LookupMapGripKindModule : Lanlavik.Windows.Lookups.EnumLookupModule<LookupMapGripKindModule, MapGripKind, LookupMapGripKindParams>
{
    /// <summary>
    /// Devrait renvoyer les valeurs a gérer avec un "YIELD RETURN" d'un enum
    /// </summary>
    /// <returns></returns>
    protected override System.Collections.Generic.IEnumerable<MapGripKind> LoadValues()
    {
        // The list order is screen, plan, then zones. Only plan printing is always offered; the
        // other two depend on the params.
        if (this.Params.Entity.PrintScreenAvailable)
        {
            yield return MapGripKind.ScreenPrinting;
        }

        // Always listed, so the list is never empty whatever the params say.
        yield return MapGripKind.PlanPrinting;

        if (this.Params.Entity.PrintingZonesAvailable)
        {
            yield return MapGripKind.PrintingZones;
        }
    }
}
