using Lanlavik.Data;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    #region Module LookupFertilizerKindModule
    /// <summary>
    /// <see cref="UICustomLookupModule{TUIModule,TEntity,TKey,TFilter}"/> des types d'engrais azotés.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class LookupNitrogenFertilizerKindModule : UICustomLookupModule<LookupNitrogenFertilizerKindModule, LookupNitrogenFertilizerKind, int, LookupNitrogenFertilizerKindFilter>
    {
        /// <summary>
        /// Surcharge de la méthode de LoadEntities qui permet de faire la liaison entre le DataProvider et de module 
        /// </summary>
        /// <returns></returns>
        protected override IEnumerable<LookupNitrogenFertilizerKind> LoadEntities()
        {
            // Params.Entity is passed through as the filter, and the provider sends it on to the
            // service.
            var entities = InstanceFor<LookupNitrogenFertilizerKindDataProvider>().GetEntities(Params.Entity, out var dataProviderResult);
            // Unlike the other modules, the result is thrown only when it has violations, rather
            // than being checked as a whole.
            if (dataProviderResult.HasViolations()) ThrowBusinessResult(dataProviderResult);
            return entities;
        }
        /// <summary>
        /// Surcharge afin de récupérer une les données dans la dropdown avec les ids
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected override LookupNitrogenFertilizerKind KeyToEntity(int key)
        {
            // The key is an int here, matching the provider's key type, not a short as in the
            // other lookups.
            return InstanceFor<LookupNitrogenFertilizerKindDataProvider>().GetEntity(key);
        }

        /// <summary>
        /// Surcharge qui permet de Renvoyer une propriété d'une entity
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        protected override string ViewToText(EntityViewBase<LookupNitrogenFertilizerKind> view)
        {
            // The drop-down shows Name, which is also the property that GetEntityByQuery matches
            // on.
            return view.Entity.Name;
        }
    }
    #endregion


}
