/*
 * Carries a raster id together with its list of image tiles.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map
{
	public class IntraPlotRasterWithTiles
	{
		public Guid IntraPlotRasterId { get; set; }
		public List<IntraPlotTile> Tiles { get; set; }
	}
}
