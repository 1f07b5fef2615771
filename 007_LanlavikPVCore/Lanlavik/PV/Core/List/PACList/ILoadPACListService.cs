/*
 * Declares loaders for PAC list lookups. Orchard planting dates and hemp cultivation destinations
 * are loaded for one harvest year id. Interplanting covers and ploughing periods each take their
 * own filter object. Every result is wrapped in a BusinessResult<List<T>>.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.PACList;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.PACList
{
    /// <summary>
    /// Contrat du service LoadPACListService
    /// </summary>
    public interface ILoadPACListService
    {
        BusinessResult<List<LookupOrchardPlantingDate>> LoadOrchardPlantingDates(Guid harvestYearId);

        BusinessResult<List<LookupHempCultivationDestination>> LoadHempCultivationDestinations(Guid harvestYearId);

        BusinessResult<List<LookupInterplantingCover>> LoadInterplantingCover(LookupInterplantingCoverFilter filter);

        BusinessResult<List<LookupPloughingPeriod>> LoadPloughingPeriod(LookupPloughingPeriodFilter filter);
    }
}
