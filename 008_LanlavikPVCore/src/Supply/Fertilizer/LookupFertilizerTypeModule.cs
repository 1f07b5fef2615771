using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;


namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    #region Module LookupFertilizerTypeModule
    /// <summary>
    /// <see cref="UICustomLookupModule{TUIModule,TEntity,TKey,TFilter}"/> des natures d'EPANDAGE.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class LookupFertilizerTypeModule : UICustomLookupModule<LookupFertilizerTypeModule, LookupFertilizerType, short, LookupFertilizerTypeFilter>
    {
        /// <summary>
        /// Lien entre la DataProvider et le module d'affichage Lookup pour la gestion de Id (Key)
        /// </summary>
        /// <param name="key"></param>
        /// <returns>Id de type generique (Entier)</returns>
        protected override LookupFertilizerType KeyToEntity(short key)
        {
            // The key is resolved through the data provider, so it reads the same cached list as
            // the drop-down.
            return InstanceFor<LookupFertilizerTypeDataProvider>().GetEntity(key);
        }

        /// <summary>
        /// Retourne le code du nature d'EPANDAGE
        /// </summary>
        /// <param name="view"></param>
        /// <returns>Code du nature EPANDAGE</returns>
        protected override string ViewToText(EntityViewBase<LookupFertilizerType> view)
        {
            // Unlike the material module, this module shows the Code of the type, not its Name.
            return view.Entity.Code;    /// Propriété de type generique (string car TDisplayPropertyType.String dans [Publish] et non TDisplayPropertyType.Code)
        }

        /// <summary>
        /// Chargement des natures d'EPANDAGE
        /// </summary>
        /// <returns>Retour de la liste des natures</returns>
        protected override IEnumerable<LookupFertilizerType> LoadEntities()
        {
            // Params.Entity is passed as the filter, which the provider uses for cache matching.
            var entities = InstanceFor<LookupFertilizerTypeDataProvider>().GetEntities(Params.Entity, out var dataProviderResult);
            // Business violations are raised here before the list is returned.
            CheckBusinessResult(dataProviderResult);
            return entities;
        }

    }
    #endregion

}
