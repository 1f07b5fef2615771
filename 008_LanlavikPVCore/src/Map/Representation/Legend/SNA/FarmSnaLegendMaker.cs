/*
 * Groups SNA views by farm through a read-only Farms lookup. The farm's Aspect id is the group key
 * and its name is the label; unknown farms, and farms without an Aspect, go to DefaultAspectId.
 * Each view counts with SurfaceForLegend and is a point or a polygon according to IsPoint, so
 * GetItemLegendsWithGeometryType can list a farm twice.
 */
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Map.SNA;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Representation.Legend.SNA
{
    public class FarmSnaLegendMaker : LegendMaker<SnaView>
    {
        public IReadOnlyDictionary<Guid, LookupFarm> Farms { get; set; }

		protected override decimal GetSurface(SnaView inputItem)
		{
			return inputItem.SurfaceForLegend;
		}

        protected override GeometryType GetGeometryType(SnaView inputItem)
        {
            return inputItem.IsPoint ? GeometryType.Point : GeometryType.Polygon;
		}

        protected override Guid GetAspectId(SnaView inputItem)
        {
            // The short-circuit reads farm.Aspect only after a successful lookup.
            if (this.Farms.TryGetValue(inputItem.FarmId, out var farm) && farm.Aspect != null)
            {
                return farm.Aspect.Id;
            }

            return this.DefaultAspectId;
        }

        protected override string GetLabel(SnaView inputItem)
        {
            this.Farms.TryGetValue(inputItem.FarmId, out var farm);

            // An unknown farm gets the "without farm" label, as in the other farm legends.
            if (farm == null)
                return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.WithoutFarm");

            return farm.Name;
        }
	}
}
