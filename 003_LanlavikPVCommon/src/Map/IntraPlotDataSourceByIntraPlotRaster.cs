/*
 * Holds one data source id with a list of raster ids and a list of geometry and value pairs.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map
{
	public class IntraPlotDataSourceByIntraPlotRaster
	{
		public Guid IntraPLotDataSourceId { get; set; }
		public List<Guid> IntraPlotRasterIds { get; set; }
		public List<GeometryIntraValueAssociation> PolygoneWithThemeVariableIdValue { get; set; }
	}
}
