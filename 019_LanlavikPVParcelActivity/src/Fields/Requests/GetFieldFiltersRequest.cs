/*
 * Filter request record for fields, with init-only criteria plus two settable properties.
 */
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ParcelActivity.Fields.Requests;

public record GetFieldFiltersRequest()
{
	public Guid HarvestYearId { get; init; }
	public HashSet<Guid> FieldIds { get; init; }
	public HashSet<Guid> FarmIds { get; init; }
	public int FieldKind { get; init; }
	/// <summary>
	/// Defaults to All when not given, and unlike the init-only criteria it can be reassigned after
	/// construction.
	/// </summary>
	public ProjectionLevel ProjectionLevel { get; set; } = ProjectionLevel.All;
	/// <summary>
	/// Like the other sets, it stays null unless assigned.
	/// </summary>
	public HashSet<Guid> CropIds { get; init; }
	public CropFilter CropFilter { get; set; }
}
