using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Location;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Location
{
    /// <summary>
    /// Représente le fournisseur de données des régions.
    /// </summary>
    public class RegionLevel1DataProvider : QueryDataProviderBase<string, RegionLevel1, string, RegionLevel1Filter>
    {
        /// <summary>
        /// Description à utiliser pour la manipulation de <see cref="RegionLevel1DataProvider"/> au sein du framework 
        /// </summary>
        public static readonly BusinessDataProviderDescription<RegionLevel1DataProvider> Description = new BusinessDataProviderDescription<RegionLevel1DataProvider>(ComponentModel.ObjectScope.Context);

        /// <summary>
        /// Charge les régions de niveau 1 correspondant au filtre
        /// </summary>
        /// <param name="parameters">Filtre de régions de niveau 1</param>
        /// <param name="loadingKind">Type de chargement réalisé. <see cref="LoadingKind"/></param>
        /// <param name="businessResult">Résultat métier de l'invocation du chargement. <see cref="BusinessResult"/></param>
        /// <returns>Liste des régions de niveau 1 </returns>
        protected override IEnumerable<RegionLevel1> LoadEntities(
            RegionLevel1Filter parameters,
            LoadingKind loadingKind,
            out BusinessResult businessResult)
        {
            // A null filter is rejected for every loading kind before the switch dereferences it.
            ParameterHelper.CheckNullParameter(parameters, "parameters");

            switch(loadingKind)
            {
                case LoadingKind.IdentifierValues:
                    {
                        // An IdentifierValues load needs a non-null id list. An empty list returns
                        // an empty collection with a fresh result and never calls the service.
                        ParameterHelper.CheckNullParameter(parameters.IdsToLoad, "parameters.IdsToLoad");
                        if (parameters.IdsToLoad.Count == 0)
                        {
                            businessResult = new BusinessResult();
                            return new RegionLevel1Collection();
                        }
                        
                        break;
                    }
                case LoadingKind.QueryKeyValue:
                    {
                        // A QueryKeyValue load must name a country. Other loading kinds fall
                        // through to the service with no extra check.
                        ParameterHelper.CheckNullParameter(parameters.CountryCodeISO, "parameters.CountryCodeISO");
                        break;
                    }
            }
            return ServiceProviderHelper<ILoadLocationService>.Instance.LoadRegionsLevel1(parameters, out businessResult);
        }

        /// <summary>
        /// Retourne la liste des régions de niveau 1 utilisables en création / modification
        /// </summary>
        /// <param name="values">Valeurs chargées à partir de la base de donnée</param>
        /// <param name="parameters">Filtre de régions de niveau 1</param>
        /// <returns>Liste des régions de niveau 1</returns>
        protected override IEnumerable<RegionLevel1> GetDisplayableEntities(IEnumerable<RegionLevel1> values, RegionLevel1Filter parameters)
        {
            // Entities are sorted by name for display and materialized, so later enumerations see
            // a fixed order and snapshot.
            return values.OrderBy(regionLevel1 => regionLevel1.Name).ToList();
        }
    }
}
