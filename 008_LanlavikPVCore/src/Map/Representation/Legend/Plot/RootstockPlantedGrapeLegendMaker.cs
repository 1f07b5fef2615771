/*
 * Assigns each planted-grape area a legend aspect and label from its rootstock, looked up in
 * Rootstocks by the optional RootstockId. The aspect checks run in order: no rootstock id gives
 * the default aspect, an empty map object id then gives Guid.Empty, and a found rootstock supplies
 * its aspect id unless it equals Guid.Empty, which also falls back to the default.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.List.Rootstock;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Plot
{
    public class RootstockPlantedGrapeLegendMaker : PlantedGrapeLegendMaker
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the rootstocks.
        /// </summary>
        /// <value>The rootstocks.</value>
        public Dictionary<Guid, LookupRootstock> Rootstocks { get; set; }
        #endregion

        protected override Guid GetAspectId(PlantedGrapeView inputItem)
        {
            if (!inputItem.RootstockId.HasValue)
                return DefaultAspectId;

            if (GuidHelper.IsNullOrEmpty(inputItem.MapObjectId))
                return Guid.Empty;

            LookupRootstock rootstock = null;
            if (inputItem.RootstockId.HasValue)
            {
                Rootstocks.TryGetValue(inputItem.RootstockId.Value, out rootstock);
            }

            if (rootstock != null && !GuidHelper.IsEqual(rootstock.Aspect.Id, Guid.Empty))
                return rootstock.Aspect.Id;

            return DefaultAspectId;
        }

        /// <summary>
        /// The label does not depend on the map object id: an area without a map object still shows
        /// its rootstock name.
        /// </summary>
        protected override string GetLabel(PlantedGrapeView inputItem)
        {
            if (!inputItem.RootstockId.HasValue)
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlantedGrapeForm.WithoutRootstock");

            LookupRootstock rootstock = null;
            if (inputItem.RootstockId.HasValue)
            {
                Rootstocks.TryGetValue(inputItem.RootstockId.Value, out rootstock);
            }

            if (rootstock == null)
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlantedGrapeForm.WithoutRootstock");

            return rootstock.Name;
        }
    }
}
