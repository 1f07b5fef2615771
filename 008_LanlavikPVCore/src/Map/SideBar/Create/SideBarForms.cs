/*
 * Enums for the map sidebar: a coordinate system kind, a north/south side and an east/west side.
 * Each type and each value carries a description attribute naming its text, and all three types
 * share the Core.Map.SideBar.SideBar description.
 */
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Map.SideBar.Create
{
	[EnumDescription("Core.Map.SideBar.SideBar")]
	public enum ProjSystemType
	{
		[EnumValueDescription("GeographicDecimal")]
		GeographicDecimal,
		[EnumValueDescription("GeographicDms")]
		GeographicDms, 
		[EnumValueDescription("Planar")]
		Planar
	}

	[EnumDescription("Core.Map.SideBar.SideBar")]
	public enum NorthSouth
	{
		[EnumValueDescription("North")]
		North,
		[EnumValueDescription("South")]
		South
	}

	[EnumDescription("Core.Map.SideBar.SideBar")]
	public enum EastWest
	{
		[EnumValueDescription("East")]
		East,
		[EnumValueDescription("West")]
		West
	}
}
