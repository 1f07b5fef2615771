/*
 * Lookup module that fetches chart kinds through LookupPERChartKindDataProvider and shows each one
 * by its Name. LoadEntities passes the module's Params.Entity filter to the provider and checks
 * the returned BusinessResult before it hands the entities on. KeyToEntity resolves a single key
 * through the same provider.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Plot.PERSynthesis
{
    /// <summary>
    /// Module Lookup des genres de graphique
    /// </summary>
    internal class LookupPERChartKindModule :
        UICustomLookupModule<LookupPERChartKindModule, LookupPERChartKind, PERChartKind, LookupPERChartKindFilter>
    {
        #region Data Loading

        protected override IEnumerable<LookupPERChartKind> LoadEntities()
        {
            BusinessResult businessResult;
            IEnumerable<LookupPERChartKind> entities =
                this.InstanceFor<LookupPERChartKindDataProvider>().GetEntities(this.Params.Entity, out businessResult);
            // The result is checked before the entities are returned, even when the list is empty.
            CheckBusinessResult(businessResult);

            return entities;
        }

        protected override LookupPERChartKind KeyToEntity(PERChartKind key)
        {
            return this.InstanceFor<LookupPERChartKindDataProvider>().GetEntity(key);
        }

        #endregion Data Loading

        /// <summary>Convertit la vue en son texte de représentation</summary>
        /// <param name="view">la vue</param>
        /// <returns>son texte de représentation</returns>
        protected override string ViewToText(Lanlavik.Windows.Data.EntityViewBase<LookupPERChartKind> view)
        {
            // Name is the resource text that the provider's LoadData sets.
            return view.Entity.Name;
        }
    }
}
