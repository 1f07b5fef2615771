/*
 * One tile: its TileIndex position and its image content as raw bytes.
 */
using Lanlavik.IC.Common;

namespace Lanlavik.PV.Common.Map
{
	public class IntraPlotTile
	{
		public TileIndex TileIndex { get; set; }
		public byte[] Image { get; set; }
	}
}
