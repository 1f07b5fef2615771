/*
 * Declares the operations of the WelmeTo data exchange service: adding a batch of actions, loading
 * reference and farm-group data, finding a plot's harvest year, checking one action and reading
 * settings. Every method except CheckAction wraps its outcome in a BusinessResult, so callers read
 * that result rather than receiving the bare value.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.WelmeTo;
using Lanlavik.PV.Core.Action;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.WelmeTo
{
    /// <summary>
    /// Contrat du service WelmeToDataExchangeService
    /// </summary>
    public interface IWelmeToDataExchangeService
    {
        BusinessResult AddActions(ActionCollection actions);

        /// <summary>
        /// Only companyId is nullable, so a caller may leave out the company but must always give
        /// the farm group.
        /// </summary>
        BusinessResult<List<WelmeToEquipment>> LoadEquipments(Guid farmGroupId, Guid? companyId);

        BusinessResult<List<WelmeToEquipmentKind>> LoadEquipmentKinds();

        BusinessResult<WelmeToFarmGroup> LoadFarmGroup(Guid farmGroupId);

        BusinessResult<List<WelmeToFarm>> LoadFarms(Guid farmGroupId);

        BusinessResult<List<WelmeToCrop>> LoadCrops(List<Guid> cropIds);

        BusinessResult<List<WelmeToUnit>> LoadUnits();

        BusinessResult<List<WelmeToThird>> LoadThirds(Guid farmGroupId);

        BusinessResult<List<WelmeToOperation>> LoadOperations();

        BusinessResult<List<WelmeToSupplyKind>> LoadSupplyKinds();

        BusinessResult<List<WelmeToSupply>> LoadSupplies(Guid farmGroupId);

        BusinessResult<List<WelmeToPlot>> LoadPlots(List<Guid> harvestYearIds, Guid farmGroupId);

        BusinessResult<Guid> GetHarvestYearId(Guid plotId);

        bool CheckAction(WelmeToAction action);

        BusinessResult<WelmeToSettings> GetSettings();
    }
}
