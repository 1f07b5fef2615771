using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Map.Representation;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// The aspects (map representation) of the farms that the farm load reads after the farm rows: the rows give only
    /// their ids.
    /// </summary>
    public partial class FarmDalService
    {
        /// <summary>
        /// With the Aspects level, replaces the aspects the farm load read as ids (the farm's own, and its third's when
        /// read) by the stored aspects. An id whose aspect is not found keeps its id-only aspect.
        /// </summary>
        /// <param name="farmFilter">The filter of the load (its info levels).</param>
        /// <param name="br">Receives the SQL errors.</param>
        /// <param name="farms">The farms loaded.</param>
        /// <param name="connect">The connection of the load.</param>
        /// <param name="aspectDataAccess">The aspect data access to read with (null: the aspect DAL).</param>
        private static void LoadFarmAspect(FarmFilter farmFilter, BusinessResult br, FarmCollection farms, Connect connect, IAspectDataAccess aspectDataAccess)
        {
            if (br.HasViolations() || farms == null || farms.Count == 0 || !farmFilter.FarmInfoLevels.HasFlag(FarmInfoLevels.Aspects))
            {
                return;
            }

            List<Aspect> farmAspects = farms.Where(farm => farm.Description != null).Select(farm => farm.Description.Aspect)
                .Concat(farms.Where(farm => farm.ThirdDescription != null).Select(farm => farm.ThirdDescription.Aspect))
                .Where(aspect => aspect != null && aspect.Id != Guid.Empty)
                .ToList();
            if (farmAspects.Count == 0)
            {
                return;
            }

            var aspectResult = new BusinessResult();
            AspectCollection aspects = (aspectDataAccess ?? new AspectDalService()).LoadAspects(connect, farmAspects.Select(aspect => aspect.Id).Distinct().ToList(), aspectResult);
            br.Merge(aspectResult);
            if (aspectResult.HasViolations() || aspects == null || aspects.Count == 0)
            {
                return;
            }

            Dictionary<Guid, Aspect> aspectsById = aspects.GroupBy(aspect => aspect.Id).ToDictionary(group => group.Key, group => group.First());
            foreach (Common.Third.Farm.Farm farm in farms)
            {
                if (farm.Description?.Aspect != null && aspectsById.TryGetValue(farm.Description.Aspect.Id, out Aspect farmAspect))
                {
                    farm.Description.Aspect = farmAspect;
                }
                if (farm.ThirdDescription?.Aspect != null && aspectsById.TryGetValue(farm.ThirdDescription.Aspect.Id, out Aspect thirdAspect))
                {
                    farm.ThirdDescription.Aspect = thirdAspect;
                }
            }
        }
    }
}
