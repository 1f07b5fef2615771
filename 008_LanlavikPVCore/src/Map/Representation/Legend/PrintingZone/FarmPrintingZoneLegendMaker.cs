/*
 * Builds a legend of printing zones grouped by farm. Each zone counts with SurfaceForLegend and is
 * always a polygon. The Farms lookup keyed by FarmId supplies the aspect id and the name; unknown
 * farms fall back to DefaultAspectId and the localized "without farm" text.
 */
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Map.PrintingZone.InputPrintingZone;
using System;
using System.Collections.Generic;
using System.Text;

namespace Lanlavik.PV.Core.Map.Representation.Legend.PrintingZone
{
	public class FarmPrintingZoneLegendMaker : LegendMaker<PrintingZoneView>
	{
		public Dictionary<Guid, LookupFarm> Farms { get; set; }

		protected override decimal GetSurface(PrintingZoneView inputItem)
		{
			return inputItem.SurfaceForLegend;
		}

		protected override Guid GetAspectId(PrintingZoneView inputItem)
		{
			LookupFarm farm = null;

			// Farms must be assigned before a legend is built; on a miss, farm stays null and the
			// zone goes to the default group.
			this.Farms.TryGetValue(inputItem.FarmId, out farm);

			if (farm != null && farm.Aspect != null)
			{
				return farm.Aspect.Id;
			}

			return this.DefaultAspectId;
		}

		protected override string GetLabel(PrintingZoneView inputItem)
		{
			LookupFarm farm = null;

			this.Farms.TryGetValue(inputItem.FarmId, out farm);

			if (farm == null)
			{
				return ApplicationResources.Instance.GetString("Core.Map.PrintingZone.InputPrintingZoneForm.WithoutFarm");
			}

			return farm.Name;
		}

		protected override GeometryType GetGeometryType(PrintingZoneView inputItem)
		{
			return GeometryType.Polygon;
		}
	}
}
