using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Supply.Fertilizer;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;


namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    #region LookupFertilizerTypeDataProvider
    /// <summary>
    /// <see cref="QueryPVDataProviderBase{TDataProvider,TKey,TEntity,TFilter}"/> des natures d'EPANDAGE.
    /// </summary>
    /// <remarks>
    /// /!\ Doit être accessible depuis l'intergiciel (PV.Core.Server) pour le cheminement des requêtes (Requête) <br></br>
    /// /!\ Même namespace pour faire la correspondance avec l'implementation dans l'intergiciel (PV.Core.Server) <br></br>
    /// /!\ Doit être création par <see cref="ObjectFactory"/> car le lien entre l'interface et la classe doit être défini dans le fichier ObjectMap.xml
    /// </remarks>
    [ExcludeFromCodeCoverage]
    public class LookupFertilizerTypeDataProvider : PV.Common.DataProvider.QueryPVDataProviderBase<LookupFertilizerTypeDataProvider, short, LookupFertilizerType, LookupFertilizerTypeFilter>
    {
        /// <summary>
        /// Constructeur statique
        /// </summary>
        static LookupFertilizerTypeDataProvider()
        {
            // The Perpetual scope keeps the fertilizer types cached instead of reloading them for
            // each lookup.
            Description.QueryCacheDescription = new QueryCacheDescription<short, LookupFertilizerType, LookupFertilizerTypeFilter>(ObjectScope.Perpetual);
            // Without this handler the cache could not match a new filter against a cached one.
            Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<LookupFertilizerTypeFilter>(QueryCacheDescription_AreEqualsEvent);
        }

        /// <summary>
        /// The base class compares the filters; this wrapper only fits it to the delegate type.
        /// </summary>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupFertilizerTypeFilter publicQuery, LookupFertilizerTypeFilter cachedQuery)
        {
            return AreEqualsEvent(publicQuery, cachedQuery);    /// implémentation héritée par <see cref="PV.Common.DataProvider.QueryPVDataProviderBase{TDataProvider,TKey,TEntity,TFilter}"/> 
        }

        /// <summary>
        /// Etablie le lien vers le Service exposé qui porte la méthode chargé de charger les natures d'EPANDAGE
        /// </summary>
        /// <param name="query"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        protected override IEnumerable<LookupFertilizerType> LoadData(LookupFertilizerTypeFilter query, out BusinessResult businessResult)
        {
            // The filter is ignored when calling the service, so every query loads the full list
            // of types.
            var result = this.InstanceOf<ILoadSupplyService>().LoadFertilizerTypes();
            // The service result is passed on as the business result unchanged.
            businessResult = result;
            return result.Value;
        }
    }
    #endregion

}
