using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core.List.SoilKind
{
    /// <summary>
    /// Représente un module attaché à un contrôle de sélection unique (combo) qui gère l'affichage de l'aide saisie de type de sol.
    /// </summary>
    public class LookupSoilKindReferentialModule : LookupValueModule<LookupSoilKindReferentialModule, String, LookupSoilKindFilter>
    {
        /// <summary>
        /// Charge la liste des valeurs texte associées à ce module.
        /// </summary>
        protected override IEnumerable<String> LoadData()
        {
            BusinessResult loadResult;
            // The load result is not checked here, so a failed load yields suggestions built from
            // whatever entities were returned.
            return GetValuesOf(InstanceFor<LookupSoilKindDataProvider>().GetEntities(Params.Entity, out loadResult), soilKind => soilKind.Name);
        }
    }
}
