/*
 * Less-than or greater-than choice for comparing an area in the parcel filter, with externally
 * sourced value descriptions.
 */
using Lanlavik.Data;
using Lanlavik.Resources;

namespace Lanlavik.PV.Core.Parcels
{
	[EnumDescription("Core.Parcels.Filter")]
	public enum AreaComparison
	{
		[EnumValueDescription("LessThan", ResourcesSource.External)]
		LessThan,
		[EnumValueDescription("GreaterThan", ResourcesSource.External)]
		GreaterThan
	}
}
