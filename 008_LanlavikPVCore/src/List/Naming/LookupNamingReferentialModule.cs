using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Naming;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.Naming
{
    /// <summary>
    /// Classe de recherche de référentiel
    /// </summary>
    public class LookupNamingReferentialModule : LookupValueModule<LookupNamingReferentialModule, string, LookupNamingFilter>
    {
        /// <summary>
        /// Charge les data à afficher dans la fenêtre de recherche
        /// </summary>
        /// <returns>Une liste de référentiel</returns>
        protected override IEnumerable<string> LoadData()
        {
            // The data kind is forced on the shared filter before every load, overriding whatever
            // the caller set, so the lookup always searches the same kind of entries.
            this.Params.Entity.DataKinds = DataKinds.Non23;
            BusinessResult result;
            var listPersistedNamings = InstanceFor<LookupNamingDataProvider>(LookupNamingDataProvider.ContextDescription).GetEntities(this.Params.Entity, out result);
            // Violations from the provider are reported before the names are projected for
            // display.
            CheckBusinessResult(result);
            return GetValuesOf(listPersistedNamings, naming => naming.Name);
        }
    }
}
