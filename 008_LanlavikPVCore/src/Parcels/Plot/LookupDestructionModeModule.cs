using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Module du lookup LookupDestructionMode
    /// </summary>
    public class LookupDestructionModeModule : UILookupModuleOnePass<LookupDestructionModeModule, LookupDestructionMode, int>
    {
        #region Fields

        /// <summary>
        /// The cache description is static, so every instance of this module shares the same cache
        /// settings, scoped to the data source.
        /// </summary>
        private static CacheDescription<int, LookupDestructionMode> _lookupDestructionModeCacheDescription = new CacheDescription<int, LookupDestructionMode>(ObjectScope.DataSource);

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Constructeur
        /// </summary>
        public LookupDestructionModeModule()
            : base(_lookupDestructionModeCacheDescription)
        {
            // Rien
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Requête de récupération des LookupDestructionMode
        /// </summary>
        /// <returns>Collection des LookupDestructionMode</returns>
        protected override IEnumerable<LookupDestructionMode> LoadEntities()
        {
            // Filled by the service call below and checked right after it, before the entities are
            // returned.
            BusinessResult results;
            // The full list of destruction modes is loaded in one call; this module takes no
            // filter.
            LookupDestructionModeCollection entities = ServiceProviderHelper<ILoadParcelsService>.Instance.LoadDestructionModes(out results);
            // Called unconditionally, unlike the regrowth and residues modules which first test
            // HasViolations.
            ThrowBusinessResult(results);

            return entities;
        }

        /// <summary>
        /// Affichage des données du lookup
        /// </summary>
        /// <param name="view">Le LookupDestructionMode</param>
        /// <returns>Les données du lookup à afficher</returns>
        protected override string ViewToText(EntityViewBase<LookupDestructionMode> view)
        {
            // The lookup displays only the entity name.
            return view.Entity.Name;
        }

        #endregion Methods
    }
}
