using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Supply.Fertilizer;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;


namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    #region LookupFertilizerMaterialDataProvider
    /// <summary>
    /// <see cref="QueryPVDataProviderBase{TDataProvider,TKey,TEntity,TFilter}"/> des matériaux EPANDAGE.
    /// </summary>
    /// <remarks>
    /// /!\ Doit être accessible depuis l'intergiciel (PV.Core.Server) pour le cheminement des requêtes (Requête) <br></br>
    /// /!\ Même namespace pour faire la correspondance avec l'implementation dans l'intergiciel (PV.Core.Server) <br></br>
    /// /!\ Doit être création par <see cref="ObjectFactory"/> car le lien entre l'interface et la classe doit être défini dans le fichier ObjectMap.xml
    /// </remarks>
    [ExcludeFromCodeCoverage]
    public sealed class LookupFertilizerMaterialDataProvider : PV.Common.DataProvider.QueryPVDataProviderBase<LookupFertilizerMaterialDataProvider, short, LookupFertilizerMaterial, LookupFertilizerMaterialFilter>
    {
        /// <summary>
        /// Constructeur statique
        /// </summary>
        static LookupFertilizerMaterialDataProvider()
        {
            // The cache is created with the Perpetual scope, so the loaded list is kept instead of
            // being reloaded for each lookup.
            Description.QueryCacheDescription = new QueryCacheDescription<short, LookupFertilizerMaterial, LookupFertilizerMaterialFilter>(ObjectScope.Perpetual);
            // The handler tells the cache whether an incoming filter matches a filter it has
            // already cached, which decides if the cached list is reused.
            Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<LookupFertilizerMaterialFilter>(QueryCacheDescription_AreEqualsEvent);
        }

        /// <summary>
        /// The base class does the comparison; this wrapper only adapts it to the delegate
        /// signature that the static constructor needs.
        /// </summary>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupFertilizerMaterialFilter publicQuery, LookupFertilizerMaterialFilter cachedQuery)
        {
            return AreEqualsEvent(publicQuery, cachedQuery);    /// implémentation héritée par <see cref="PV.Common.DataProvider.QueryPVDataProviderBase{TDataProvider,TKey,TEntity,TFilter}"/> 
        }

        /// <summary>
        /// Etablie le lien vers le Service exposé qui porte la méthode chargé de charger les matériaux EPANDAGE
        /// </summary>
        /// <param name="query"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        protected override IEnumerable<LookupFertilizerMaterial> LoadData(LookupFertilizerMaterialFilter query, out BusinessResult businessResult)
        {
            // The filter is not passed to the service, so every query gets the same full list of
            // materials.
            var result = this.InstanceOf<ILoadSupplyService>().LoadFertilizerMaterials();
            // The whole service result is handed back as the business result, so its violations
            // reach the caller unchanged.
            businessResult = result;
            return result.Value;
        }
    }
    #endregion

}
