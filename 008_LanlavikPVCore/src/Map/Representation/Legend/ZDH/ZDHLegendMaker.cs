/*
 * Shared base for ZDH legends: every ZDH view counts with its SurfaceForLegend and is drawn as a
 * polygon, so subclasses define only the aspect id and the label.
 */
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Core.Map.ZDH.InputZDH;
using System;

namespace Lanlavik.PV.Core.Map.Representation.Legend.ZDH
{
	public abstract class ZDHLegendMaker : LegendMaker<ZDHView>
	{
		protected abstract override Guid GetAspectId(ZDHView inputItem);

		protected abstract override string GetLabel(ZDHView inputItem);

		protected override decimal GetSurface(ZDHView inputItem)
		{
			return inputItem.SurfaceForLegend;
		}

        protected override GeometryType GetGeometryType(ZDHView inputItem)
        {
			return GeometryType.Polygon;
		}

    }
}
