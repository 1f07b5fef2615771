/*
 * Identifies a raster record by its own id plus aspect, harvest year and farm ids.
 */
using System;


namespace Lanlavik.PV.Common.Map
{
	public class IntraPlotRaster
	{
		public Guid IntraPlotRasterId { get; set; }
		public Guid AspectId { get; set; }
		public Guid HarvestYearId { get; set; }
		public Guid FarmId { get; set; }
	}
}
