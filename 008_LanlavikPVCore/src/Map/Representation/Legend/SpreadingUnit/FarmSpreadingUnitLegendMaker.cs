/*
 * Assigns each spreading unit a legend aspect and label from its farm, looked up in Farms by
 * FarmId; an unknown farm yields the default aspect and a localized no-farm text, and a farm
 * without an aspect keeps its name but gets the default aspect.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit;

namespace Lanlavik.PV.Core.Map.Representation.Legend.SpreadingUnit
{
    internal class FarmSpreadingUnitLegendMaker : SpreadingUnitLegendMaker
    {
        #region Properties
        
        /// <summary>
        ///     Gets or sets the farms.
        /// </summary>
        /// <value>The farms.</value>
        public Dictionary<Guid, LookupFarm> Farms { get; set; }
        #endregion

        protected override Guid GetAspectId(SpreadingUnitView inputItem)
        {
            LookupFarm farm;
            // FarmId is looked up directly with no presence check; Farms must be assigned.
            Farms.TryGetValue(inputItem.FarmId, out farm);

            if (farm != null && farm.Aspect != null)
                return farm.Aspect.Id;

            return DefaultAspectId;
        }

        protected override string GetLabel(SpreadingUnitView inputItem)
        {
            LookupFarm farm;
            Farms.TryGetValue(inputItem.FarmId, out farm);

            if (farm == null)
                return ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.WithoutFarm");

            return farm.Name;
        }
    }
}
