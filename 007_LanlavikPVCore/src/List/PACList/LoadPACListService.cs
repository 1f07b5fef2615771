/*
 * Exposes the four lookup loads as BusinessResult-wrapped service calls. Each method creates a
 * typed result and hands it to a fresh LoadPACListDalService as its BusinessResult, so any error
 * recorded during the load lands in that same object. The returned list is then stored as Value.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.PACList;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.PACList
{
    public class LoadPACListService : ServiceBase, ILoadPACListService
    {
        /// <summary>
        /// Chargement de la liste de <see cref="LookupOrchardPlantingDate"/>
        /// </summary>
        /// <param name="harvestYearId">L'identifiant de l'exercice pour du filtrage.</param>
        /// <returns>Une liste de <see cref="LookupOrchardPlantingDate"/></returns>
        public BusinessResult<List<LookupOrchardPlantingDate>> LoadOrchardPlantingDates(Guid harvestYearId)
        {
            var result = new BusinessResult<List<LookupOrchardPlantingDate>>();
            // The result is assigned in the initializer, before the load runs; that is what routes
            // the DAL's errors into this result instead of a lazily created one that would be
            // discarded.
            var list = new LoadPACListDalService { BusinessResult = result }.LoadOrchardPlantingDates(harvestYearId);
            // Value is set whether or not the load succeeded, so callers should check the result's
            // state before trusting the list.
            result.Value = list;
            return result;
        }

        /// <summary>
        /// Chargement de la liste de <see cref="LookupHempCultivationDestination"/>
        /// </summary>
        /// <param name="harvestYearId">L'identifiant de l'exercice pour du filtrage.</param>
        /// <returns>Une liste de <see cref="LookupHempCultivationDestination"/></returns>
        public BusinessResult<List<LookupHempCultivationDestination>> LoadHempCultivationDestinations(Guid harvestYearId)
        {
            var result = new BusinessResult<List<LookupHempCultivationDestination>>();
            var list = new LoadPACListDalService { BusinessResult = result }.LoadHempCultivationDestinations(harvestYearId);
            result.Value = list;
            return result;
        }
        public BusinessResult<List<LookupInterplantingCover>> LoadInterplantingCover(LookupInterplantingCoverFilter filter)
        {
            var result = new BusinessResult<List<LookupInterplantingCover>>();
            // Same pattern written inline; filter is passed through without a null check.
            result.Value = new LoadPACListDalService { BusinessResult = result }.LoadInterplantingCover(filter);
            return result;
        }

        public BusinessResult<List<LookupPloughingPeriod>> LoadPloughingPeriod(LookupPloughingPeriodFilter filter)
        {
            var result = new BusinessResult<List<LookupPloughingPeriod>>();
            result.Value = new LoadPACListDalService { BusinessResult = result }.LoadPloughingPeriod(filter);
            return result;
        }
    }
}
