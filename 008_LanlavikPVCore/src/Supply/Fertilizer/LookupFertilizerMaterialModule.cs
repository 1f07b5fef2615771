using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;


namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    #region Module LookupFertilizerMaterialModule
    /// <summary>
    /// <see cref="UICustomLookupModule{TUIModule,TEntity,TKey,TFilter}"/> des matériaux EPANDAGE.
    /// </summary>
    [Publish(typeof(PopLookupFertilizerMaterialModule))]
    [ExcludeFromCodeCoverage]
    public sealed class LookupFertilizerMaterialModule : UICustomLookupModule<LookupFertilizerMaterialModule, LookupFertilizerMaterial, short, LookupFertilizerMaterialFilter>
    {
        /// <summary>
        /// Lien entre la DataProvider et le module d'affichage Lookup pour la gestion de Id (Key)
        /// </summary>
        /// <param name="key"></param>
        /// <returns>Id de type generique (Entier)</returns>
        protected override LookupFertilizerMaterial KeyToEntity(short key)
        {            
            // The entity is looked up through the data provider, so it comes from the same cache
            // that fills the list.
            return InstanceFor<LookupFertilizerMaterialDataProvider>().GetEntity(key);
        }

        /// <summary>
        /// Retourne le nom du materiaux d'EPANDAGE
        /// </summary>
        /// <param name="view"></param>
        /// <returns>Nom du materiaux EPANDAGE</returns>
        protected override string ViewToText(EntityViewBase<LookupFertilizerMaterial> view)
        {
            // The list shows the Name of the material, not its Code.
            return view.Entity.Name;    /// Propriété de type generique (string car TDisplayPropertyType.String dans [Publish] et non TDisplayPropertyType.Code)
        }

        /// <summary>
        /// Chargement des matériaux d'EPANDAGE
        /// </summary>
        /// <returns>Retour de la liste des matériaux</returns>
        protected override IEnumerable<LookupFertilizerMaterial> LoadEntities()
        {
            // Params.Entity is the filter, so a repeated filter can be answered from the provider
            // cache.
            var entities = InstanceFor<LookupFertilizerMaterialDataProvider>().GetEntities(Params.Entity, out var dataProviderResult);
            // Business violations from loading are checked here before the entities reach the
            // drop-down.
            CheckBusinessResult(dataProviderResult);
            return entities;
        }
    }
    #endregion

}
