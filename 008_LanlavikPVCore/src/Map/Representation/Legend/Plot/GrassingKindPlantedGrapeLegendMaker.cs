/*
 * Assigns each planted-grape area a legend aspect and label from its grassing kind, looked up in
 * GrassingKinds by the optional integer GrassingKindId, and measures it by its grassing surface
 * instead of SurfaceForLegend.
 */
using System;
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Plot
{
    public class GrassingKindPlantedGrapeLegendMaker : PlantedGrapeLegendMaker
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the grassing kinds.
        /// </summary>
        /// <value>The grassing kinds.</value>
        public Dictionary<int, LookupGrassingKind> GrassingKinds { get; set; }
        #endregion

        protected override Guid GetAspectId(PlantedGrapeView inputItem)
        {
            LookupGrassingKind grassingKind = null;

            if (inputItem.GrassingKindId.HasValue)
                GrassingKinds.TryGetValue(inputItem.GrassingKindId.Value, out grassingKind);

            // Three cases share the default aspect: no kind found, a kind with a null Aspect, and
            // an aspect whose id GuidHelper.IsNullOrEmpty reports as empty.
            if (grassingKind == null || grassingKind.Aspect == null || GuidHelper.IsNullOrEmpty(grassingKind.Aspect.Id))
                return DefaultAspectId;

            return grassingKind.Aspect.Id;
        }

        protected override string GetLabel(PlantedGrapeView inputItem)
        {
            LookupGrassingKind grassingKind = null;

            if (inputItem.GrassingKindId.HasValue)
                GrassingKinds.TryGetValue(inputItem.GrassingKindId.Value, out grassingKind);

            if (grassingKind == null)
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlantedGrapeForm.WithoutGrassingKind");

            return grassingKind.Name;
        }

        /// <summary>
        /// Returns GrassingSurface in place of the base class's SurfaceForLegend.
        /// </summary>
        protected override decimal GetSurface(PlantedGrapeView inputItem)
        {
            return inputItem.GrassingSurface;
        }
    }
}
