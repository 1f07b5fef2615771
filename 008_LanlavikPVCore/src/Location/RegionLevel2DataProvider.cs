using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Location;

namespace Lanlavik.PV.Core.Location
{
    /// <summary>
    /// Représente le fournisseur de données des régions.
    /// </summary>
    public class RegionLevel2DataProvider : QueryDataProviderBase<string, RegionLevel2, string, RegionLevel2Filter>
    {
        /// <summary>
        /// Description à utiliser pour la manipulation de <see cref="RegionLevel2DataProvider"/> au sein du framework 
        /// </summary>
        public static readonly BusinessDataProviderDescription<RegionLevel2DataProvider> ContextDescription = new BusinessDataProviderDescription<RegionLevel2DataProvider>(ComponentModel.ObjectScope.Context);

        /// <summary>
        /// Charge les régions de niveau 2 correspondant au filtre
        /// </summary>
        /// <param name="parameters">Filtre de régions de niveau 2</param>
        /// <param name="loadingKind">Type de chargement réalisé. <see cref="LoadingKind"/></param>
        /// <param name="businessResult">Résultat métier de l'invocation du chargement. <see cref="BusinessResult"/></param>
        /// <returns>Liste des régions de niveau 2 </returns>
        protected override IEnumerable<RegionLevel2> LoadEntities(
            RegionLevel2Filter parameters,
            LoadingKind loadingKind,
            out BusinessResult businessResult)
        {
            // The service result is passed through as a list copy. A null from the service stays
            // null.
            List<RegionLevel2>  regionsLevel2 = ServiceProviderHelper<ILoadLocationService>.Instance.LoadRegionsLevel2(parameters, out businessResult);

            if (regionsLevel2 != null)
                return regionsLevel2.ToList();
            return null;
        }

        /// <summary>
        /// Récupérer la liste des données (par code niveau 2) pour la liste des codes de régions de niveau 1 passée en paramètre 
        /// </summary>
        /// <remarks>
        /// Si dans les codes de niveau 1, certains n'ont pas de données (par code niveau 2) dans le cache, les codes de niveau 1 manquant sont ajoutés au paramètre puis chargés depuis la base de donnée
        /// </remarks>
        /// <param name="parameters"> Filtre de régions de niveau 2 </param>
        /// <param name="loadingKind">Type de chargement réalisé. <see cref="LoadingKind"/></param>
        /// <param name="businessResult">Résultat métier de l'invocation du chargement. <see cref="BusinessResult"/></param>
        /// <returns> Retoune la liste des régions de niveau 2 </returns>
        public IEnumerable<RegionLevel2> GetEntitiesByQueryKeys(RegionLevel2Filter parameters,
            LoadingKind loadingKind,
            out BusinessResult businessResult)
        {
            List<RegionLevel2> regionLevel2Collection;
            List<RegionLevel2> result = new List<RegionLevel2>();
            // Codes are walked from the end because cached ones are removed from the caller's list
            // during the loop. Going backwards keeps the remaining indexes valid.
            String regionLevel1Code = null;
            businessResult = new BusinessResult();

            // Rechercher les codes de certaine region de niveau 1 qu'on souhaite charger dans le cache 
            for (int i = parameters.RegionsLevel1Codes.Count - 1; i >= 0; i--)
            {
                regionLevel1Code = parameters.RegionsLevel1Codes[i];
                // An empty cache hit counts as a miss, so a level 1 code with no level 2 regions
                // is sent to the service again on every call.
                regionLevel2Collection = TryGetQueryKey(regionLevel1Code).ToList();

                if(!regionLevel2Collection.IsEmpty())
                {
                    // alimenter la liste du résultat avec le Cache pour les données correspondant à certaine region niveau 1
                    parameters.RegionsLevel1Codes.Remove(regionLevel1Code);
                    result.AddRange(regionLevel2Collection);
                }
            }

            // s'il reste certain code niveau 1 pas dans le cache, les charger depuis la base de donnée  
            if(parameters.RegionsLevel1Codes.Count > 0)
            {
                // Only the missing codes reach the service. Example: codes A, B and C with A
                // cached sends only B and C, and the result holds A's regions plus the loaded
                // ones. The businessResult from this load replaces the empty one set above.
                regionLevel2Collection = (LoadEntities(parameters, loadingKind, out businessResult) ?? Enumerable.Empty<RegionLevel2>()).ToList();
                result.AddRange(regionLevel2Collection);

                foreach (RegionLevel2 regionLevel2 in regionLevel2Collection)
                {
                    // ajout dans le cache
                    // le Cache n'est mis à jour que pour les données chargées par code niveau 1
                    AddEntityByQueryKey(regionLevel2.RegionLevel1Code, regionLevel2);
                }
            }

            return result;
        }

        /// <summary>
        /// Créé un nouveau régions de niveau 2 saisie par l'utilisateur à l'aide de l'objet passé en paramètre 
        /// </summary>
        public void CreateCustomRegionLevel2(RegionLevel2 regionLevel2)
        {
            // The region is added as given. Nothing here checks its code or uniqueness.
            ParameterHelper.CheckNullParameter(regionLevel2, "regionLevel2");
            
            AddEntity(regionLevel2);
        }

        /// <summary>
        /// Initialiser une instance de <see cref="RegionLevel2"/> à l'aide du nom passé en paramètre et ajoute l'objet pour le fournisseur de données
        /// </summary>
        /// <param name="customRegionLevel2Name">Le nom des régions</param>
        /// <returns>Le code de la région de niveau 2 créée</returns>
        public string InitializeCustomRegionLevel2(string customRegionLevel2Name)
        {
            // A null name is rejected, but an empty name is accepted.
            ParameterHelper.CheckNullParameter(customRegionLevel2Name, "customRegionLevel2Name");

            var regionLevel2 = new RegionLevel2()
            {
                Code = Guid.NewGuid().ToString(),
                Name = customRegionLevel2Name
            };

            AddEntity(regionLevel2);
            return regionLevel2.Code;
        }
    }
}
