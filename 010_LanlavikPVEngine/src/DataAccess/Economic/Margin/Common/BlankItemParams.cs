/*
 * Holds the row width that BlankAdder pads groups to.
 */
namespace Lanlavik.PV.Engine.DataAccess.Economic.Margin.Common;

public sealed class BlankItemParams
{
	public int ItemsCountPerRow { get; set; }
}
