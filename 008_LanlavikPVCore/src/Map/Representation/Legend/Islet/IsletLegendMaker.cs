/*
 * Shared base for islet legends: each islet counts with its SurfaceForLegend and is always a
 * polygon, so subclasses supply only the aspect id and the label.
 */
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Core.Parcels.Islet.InputIslet;
using System;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Islet
{
    public abstract class IsletLegendMaker : LegendMaker<IsletView> 
    {
		protected abstract override Guid GetAspectId(IsletView inputItem);

		protected abstract override string GetLabel(IsletView inputItem);

		protected override decimal GetSurface(IsletView inputItem)
		{
			return inputItem.SurfaceForLegend;
		}

        protected override GeometryType GetGeometryType(IsletView inputItem)
        {
			return GeometryType.Polygon;
		}
    }
}
