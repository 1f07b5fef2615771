/*
 * Builds per-farm identification strings for a set of farm ids. GetFarmerIdentifications first
 * gives every farm an empty string, then merges the farmer lookup from the labor data access. Only
 * if the merged result succeeds does it turn each farm's farmers into a single string through the
 * rule object. GetManagementUnits takes the stored management units and replaces any null or empty
 * value with a fixed default id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Third.Farm.Cuaderno;
using Lanlavik.PV.Core.Third.FarmLabor;

namespace Lanlavik.PV.Core.SIEX
{
    public sealed class SiexRuleService : ISiexRuleService
    {
        /// <summary>
        /// GetManagementUnits uses this value for every farm whose stored unit is null or empty.
        /// </summary>
        internal static readonly string DefaultManagementUnitId = "B46797288";

        private readonly ICuadernoInfoDataAccess _cuadernoInfoDataAccess;
        private readonly IFarmLaborDataAccess _farmLaborDataAccess;
        private readonly ISiexRule _siexRule;

        /// <summary>
        /// Wires the concrete data-access and rule implementations; the other constructor accepts
        /// substitutes.
        /// </summary>
        public SiexRuleService()
            : this(new CuadernoInfoDAL(), new FarmLaborDalService(), new SiexRule())
        {

        }

        public SiexRuleService(ICuadernoInfoDataAccess cuadernoInfoDataAccess, IFarmLaborDataAccess farmLaborDataAccess, ISiexRule siexRule)
        {
            _cuadernoInfoDataAccess = cuadernoInfoDataAccess;
            _farmLaborDataAccess = farmLaborDataAccess;
            _siexRule = siexRule;
        }

        public BusinessResult<Dictionary<Guid, string>> GetFarmerIdentifications(IEnumerable<Guid> farmIds)
        {
            // Null or empty input throws instead of returning an empty dictionary.
            if (farmIds == null || !farmIds.Any())
            {
                throw new ArgumentException("farmIds");
            }

            var result = new BusinessResult<Dictionary<Guid, string>>();
            // Every requested farm starts with an empty string, so a failed lookup still returns a
            // key per farm. ToDictionary throws if the same farm id appears twice.
            result.Value = farmIds.ToDictionary(id => id, farmerNationalIdentification => string.Empty);
            BusinessResult<Dictionary<Guid, List<FarmerIdentification>>> farmerNationIdentifications = _farmLaborDataAccess.GetFarmerIdentifications(farmIds);
            result.Merge(farmerNationIdentifications);

            if (result.IsSuccess)
            {
                foreach (var farmId in farmIds)
                {
                    // The indexer throws KeyNotFoundException if the lookup has no entry for a
                    // requested farm. Each identification is wrapped as a FarmLabor carrying only
                    // the id, identification and name.
                    var farmers = farmerNationIdentifications.Value[farmId].Select(farmer => new FarmLabor
                    {
                        Id = farmer.Id,
                        Description = new FarmLaborDescription { Identification = farmer.Identification },
                        ThirdDescription = new PV.Common.Third.ThirdDescription { Name = farmer.Name }
                    });
                    result.Value[farmId] = _siexRule.GetFarmersIdentification(farmers);
                }
            }

            return result;
        }

        public BusinessResult<Dictionary<Guid, string>> GetManagementUnits(IEnumerable<Guid> farmIds)
        {
            if (farmIds == null || !farmIds.Any())
            {
                throw new ArgumentException("farmIds");
            }

            BusinessResult<Dictionary<Guid, string>> result = _cuadernoInfoDataAccess.GetManagementUnits(farmIds);
            // The keys are copied to a list first so the dictionary can be written inside the
            // loop. For example, {A:"", B:"X"} becomes {A:default id, B:"X"}.
            foreach (Guid farmId in result.Value.Keys.ToList())
            {
                if (string.IsNullOrEmpty(result.Value[farmId]))
                {
                    result.Value[farmId] = SiexRuleService.DefaultManagementUnitId;
                }
            }

            return result;
        }
    }
}
