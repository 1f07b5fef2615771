using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.FarmLabor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// Fournisseur de STO Tiers.
    /// </summary>
    public class LookupThirdDataProvider : QueryPVDataProviderBase<LookupThirdDataProvider, Guid, LookupThird, LookupThirdFilter>
    {
        #region constructeur
        static LookupThirdDataProvider() // Mantis 33624 : Cache statique
        {
            // The cache is static, so every instance of this provider shares one set of loaded
            // thirds until Invalidate is called.
            Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupThird, LookupThirdFilter>(ObjectScope.Static);
            // Cache lookups match a query through this handler, so any filter field that changes
            // the loaded data must be compared there.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public LookupThirdDataProvider()
        {
            // Invalidation du composant lors de la modification d'un tiers
            this.InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(ThirdDataChangedNotifierDescriptions.FarmLaborDataNotifierChangedDescription).Notified += LookupThirdDataProvider_Notified;
        }
        #endregion

        #region internal
        /// <summary>
        /// A cached query matches only when the base comparison passes and every third-specific
        /// field that ConvertToCachedQuery keeps is equal.
        /// </summary>
        private static bool QueryCacheDescription_AreEqualsEvent(LookupThirdFilter publicQuery, LookupThirdFilter cachedQuery)
        {
            bool result = false;

            result = AreEqualsEvent(publicQuery, cachedQuery);
            if(result)
            {
                // The action dates, affected thirds, current third, kinds, input kind and shown
                // flag are blanked in cached queries, so they are left out of the comparison; the
                // ones that filter are applied from the public query by GetDisplayableEntities.
                result = EqualsHelper<Guid>.AreEquals(publicQuery.FarmGroupIds, cachedQuery.FarmGroupIds)
                    && publicQuery.FarmerMode == cachedQuery.FarmerMode
                    && publicQuery.UsedActionOnly == cachedQuery.UsedActionOnly
                    && publicQuery.UsedInCadastralPlotOnly == cachedQuery.UsedInCadastralPlotOnly && publicQuery.FarmGroupId == cachedQuery.FarmGroupId
                    && publicQuery.ThirdCategories == cachedQuery.ThirdCategories && publicQuery.HarvestYearId == cachedQuery.HarvestYearId && publicQuery.ThirdKinds == cachedQuery.ThirdKinds
                    && publicQuery.HarvestYearEndingDate == cachedQuery.HarvestYearEndingDate && publicQuery.HarvestYearStartingDate == cachedQuery.HarvestYearStartingDate;
            }

            return result;
        }

        /// <summary>
        /// Runs when third data changes; any non-None action drops the shared cache so the next
        /// query reloads.
        /// </summary>
        private void LookupThirdDataProvider_Notified(object sender, DataChangedNotifierEventArgs e)
        {
            // A null argument or an action of None leaves the cache untouched.
            if(e != null && e.Action != Common.StateContextInfoLevel.None)
            {
                Invalidate();
            }
        }
        #endregion

        #region QueryPVDataProviderBase<LookupThirdDataProvider,Guid,LookupThird,LookupThirdQuery> membres
        /// <summary>
        /// Chargement des données
        /// </summary>
        /// <param name="query">critères de recherche</param>
        /// <param name="businessResult">erreurs</param>
        /// <returns>collection des données</returns>
        protected override IEnumerable<LookupThird> LoadData(LookupThirdFilter query, out BusinessResult businessResult)
        {
            // The service receives the full public query; narrowing for display happens later in
            // GetDisplayableEntities.
            return this.InstanceOf<ILoadThirdService>().LoadThirds(query, out businessResult); // Mantis 31275
        }

        /// <summary>
        /// Recuperation des entités à afficher.
        /// </summary>
        /// <param name="values">Entités.</param>
        /// <param name="parameters">Layer de liaison.</param>
        protected override IEnumerable<LookupThird> GetDisplayableEntities(IEnumerable<LookupThird> values, LookupThirdFilter parameters)
        {
            // Mantis 29014 : Ajout de critères de filtre.
            // Mantis 31178 PVR - TTH - Pas de filtre à l'identique pour les traitements
            LookupThirdCollection collection = new LookupThirdCollection();
            // A team filter restricts the list to FarmLaborIds first; inside it the current third
            // is kept unconditionally, and every other third must pass both the
            // visibility/category rules and the date rules.
            foreach(LookupThird farmLabor in values)
            {
                if(!parameters.HasFarmLaborTeamFilter || parameters.FarmLaborIds.Contains(farmLabor.Id))
                {
                    // Jira #2425-2 : le tiers courant est toujours conservé afin de l'afficher
                    if(farmLabor.Id == parameters.CurrentThirdId)
                        collection.Add(farmLabor);
                    else
                    {
                        // CanDisplayEntity runs first, so the date checks are only evaluated for
                        // thirds that pass the category and group rules.
                        if(CanDisplayEntity(farmLabor, parameters) && FarmLaborIsInDates(farmLabor, parameters))
                            collection.Add(farmLabor);
                    }
                }
            }
            // #778.
            return collection.OrderBy(t => t.Name ?? string.Empty).ThenBy(t => t.FirstName ?? string.Empty);
        }

        /// <summary>
        /// A third with no starting date, or a filter with neither an action nor a harvest-year
        /// start date, is always accepted. With an action start date, a third that started on or
        /// before it and has not ended before it is accepted. Every other case falls through to the
        /// harvest-year check.
        /// </summary>
        internal static bool FarmLaborIsInDates(LookupThird farmLabor, LookupThirdFilter parameters)
        {
            // Si la date de création du tiers est null... on ne peut juger...
            if(farmLabor.StartingDate == null)
                return true;
            // Si pas de dates... Pas de filtre
            if(parameters.ActionStartingDate == null && parameters.HarvestYearStartingDate == null)
                return true;
            // Si la date de début de l'action est renseigné, on ne s'intéresse qu'a celle-ci
            if(parameters.ActionStartingDate != null)
            {
                // Si la date de début du tiers est inférieure a celle du début de l'action
                if(farmLabor.StartingDate <= parameters.ActionStartingDate)
                {
                    // Si la date de fin est null, on filtre pas
                    if(farmLabor.EndingDate == null || farmLabor.EndingDate == null || farmLabor.EndingDate >= parameters.ActionStartingDate)
                        return true;
                }
            }

            // Si pas de dates d'action... on vérifie avec la date de l'année culturale
            return FarmLaborIsInHarvestYear(farmLabor, parameters);
        }

        /// <summary>
        /// Overlap test: the third must start on or before the harvest-year end and, when it has an
        /// ending date, end on or after the harvest-year start. For a year running Sep 1 to Aug 31,
        /// a third covering Jan 1 to Mar 1 is kept, and one that ended on Aug 15 of the previous
        /// year is rejected.
        /// </summary>
        private static bool FarmLaborIsInHarvestYear(LookupThird farmLabor, LookupThirdFilter parameters)
        {
            //Filtre sur l'année culturale
            if(parameters.HarvestYearStartingDate == null)
                return false;
            // With a null harvest-year ending date this lifted comparison is false, so the third
            // is rejected.
            if(farmLabor.StartingDate <= parameters.HarvestYearEndingDate) // Mantis 30313 #1 & 2 controler date debut premier, gérer nullable des dates
            {
                if(farmLabor.EndingDate != null)
                {
                    if(farmLabor.EndingDate == null || parameters.HarvestYearStartingDate == null)
                        return false;
                    return farmLabor.EndingDate >= parameters.HarvestYearStartingDate;
                }
                // A third with no ending date that started before the year ends is treated as
                // still active.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every rejection returns noneLabelResult rather than false, so the "None" entry survives
        /// all the filters whenever NeedsNoneLabel is set.
        /// </summary>
        private static bool CanDisplayEntity(LookupThird farmLabor, LookupThirdFilter parameters)
        {
            // Un tiers exclu reste affiché s'il s'agit de la valeur "Aucun" demandée
            bool noneLabelResult = parameters.NeedsNoneLabel && farmLabor.Id == LookupFilterBase.NoneValueGuidId;

            // On récupère les tiers utilisés
            if((farmLabor.IsVisible != 1) && !parameters.UsedActionOnly && !(parameters.SelectedKeys != null && parameters.SelectedKeys.Contains(farmLabor.Id)))
                return noneLabelResult;

            // Mantis 25333 
            // #574 : Les tiers déjà affectés ne sont pas proposés.
            if(parameters.AffectedThirds != null && parameters.AffectedThirds != null && parameters.AffectedThirds.Contains(farmLabor.Id))
                return noneLabelResult;

            // #608.
            if(parameters.ThirdCategories != ThirdCategories.None && (farmLabor.ThirdCategory & parameters.ThirdCategories) != farmLabor.ThirdCategory)
                return noneLabelResult;

            // #634.
            if(parameters.FarmLaborKinds != FarmLaborKinds.None && farmLabor.FarmLaborKind != FarmLaborKinds.None && (farmLabor.FarmLaborKind & parameters.FarmLaborKinds) != farmLabor.FarmLaborKind)
                return noneLabelResult;

            // Mantis 26172
            if(parameters.FarmGroupIds != null && ((parameters.FarmGroupIds == null
                || (farmLabor.FarmGroupId != null && parameters.FarmGroupIds.Contains(farmLabor.FarmGroupId.Value))) == false && farmLabor.FarmGroupId != null))
                return noneLabelResult;

            // Reaching here means every applicable filter either passed or was skipped because its
            // criterion was unset.
            return true;
        }
        #endregion

        #region Redéinition simpleObjectBase<LookupThirdDataProvider>
        /// <summary>
        /// Conversion en query de cache.
        /// </summary>
        /// <param name="publicQuery">Requête public.</param>
        /// <returns>La requête du cache.</returns>
        protected override LookupThirdFilter ConvertToCachedQuery(LookupThirdFilter publicQuery)
        {
            // These fields are cleared so that queries differing only in them map to one cached
            // load.
            LookupThirdFilter cachedQuery = base.ConvertToCachedQuery(publicQuery);
            cachedQuery.ActionEndingDate = null;
            cachedQuery.ActionStartingDate = null;
            cachedQuery.AffectedThirds = null;
            // Guid.Empty stands for "no current third" in the cached query.
            cachedQuery.CurrentThirdId = Guid.Empty;
            cachedQuery.FarmLaborKinds = FarmLaborKinds.None;
            cachedQuery.InputKind = 0;
            cachedQuery.IsFilterShown = false;
            return cachedQuery;
        }
        #endregion
    }
}
