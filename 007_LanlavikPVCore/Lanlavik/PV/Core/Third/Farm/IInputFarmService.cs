/*
 * Declares the farm operations on top of ILoader and IMerger typed on Farm and FarmFilter, and
 * mixes two result styles. Adding, loading one, loading many and updating hand back an out
 * BusinessResult. Deletions, id lookups, sync basket details and specification association return
 * a BusinessResult directly, typed when they carry data. Deleting farms is qualified by a
 * FarmDeleteKind, and farm groups are deleted either under a FarmFilter or together with their
 * concepts. Other lookups map identification codes to farm ids, farm ids to farm group ids, and
 * farm group ids to all their farm ids.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.ServiceModel;
using Lanlavik.Rights;
using System;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// Contrat du service InputFarmService
    /// </summary>
    public interface IInputFarmService : ILoader<Common.Third.Farm.Farm, Common.Third.Farm.FarmFilter>, IMerger<Common.Third.Farm.Farm, Common.Third.Farm.FarmFilter>
    {
        void AddFarm(Lanlavik.PV.Common.Third.Farm.Farm farm, out BusinessResult businessResult);

        Lanlavik.PV.Common.Third.Farm.Farm LoadFarm(Guid farmId, FarmInfoLevels farmInfoLevel, out BusinessResult businessResult);

        Lanlavik.PV.Common.Third.Farm.FarmCollection LoadFarms(Lanlavik.PV.Common.Third.Farm.FarmFilter farmFilter, out BusinessResult businessResult);

        BusinessResult<List<Guid>> LoadAllFarmIds(List<Guid> farmGroupIds);

        BusinessResult<List<SyncBasketDetail>> LoadSyncBasketDetails(Guid farmGroupId);

        void UpdateFarm(Common.Third.Farm.Farm farm, Common.Third.Farm.FarmInfoLevels farmInfoLevel, out BusinessResult businessResult);

        BusinessResult DeleteFarms(List<Guid> farmIds, FarmDeleteKind farmDeleteKind);

        BusinessResult DeleteFarmGroups(HashSet<Guid> farmGroupIds, FarmFilter farmFilter);

        Lanlavik.PV.Common.Third.Farm.FarmGroup GetIndividualFarmGroup(Lanlavik.PV.Common.Third.Farm.FarmGroup proposedFarmGroup, out BusinessResult businessResult);

        BusinessResult DeleteFarmGroupsWithConcepts(IEnumerable<Guid> farmGroupIds);

        BusinessResult<Dictionary<string, Guid>> GetFarmIdsFromIdentificationCodes(List<string> siretsToCheck);

        Lanlavik.Data.BusinessResult<Dictionary<Guid, Guid>> LoadFarmGroupIdsFromFarmIds(IEnumerable<Guid> farmIds);

        BusinessResult<List<FarmChange>> AssociateSpecifications(FarmFilter filter, HashSet<Guid> toAssociateIds, HashSet<Guid> toUnassociateIds);
    }
}
