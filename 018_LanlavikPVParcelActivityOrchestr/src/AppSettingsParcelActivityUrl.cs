using System.ComponentModel.DataAnnotations;


namespace Lanlavik.PV.ParcelActivity.Orchestrator;


/// <summary>
/// IOptions for the param "Urls:ParcelActivity" from the appsettings.
/// </summary>
internal sealed record AppSettingsParcelActivityUrl
{
	/// <summary>
	/// Path leading to the section containing the current record.
	/// </summary>
	public const string SectionName = "Urls:ParcelActivity";

	/// <summary>
	/// URL base for activity management.
	/// Must ends with <c>/</c>.
	/// </summary>
	[Required]
	public required string Activity { get; init; }
	/// <summary>
	/// URL base for activity management for the V2 of the API.
	/// Must ends with <c>/</c>.
	/// </summary>
	[Required]
	public required string ActivityV2 { get; init; }
	/// <summary>
	/// URL base for fields management.
	/// Must ends with <c>/</c>.
	/// </summary>
	[Required]
	public required string Field { get; init; }
	/// <summary>
	/// URL base for Fields management for the V2 of the API.
	/// Must ends with <c>/</c>.
	/// </summary>
	[Required]
	public required string FieldV2 { get; init; }
}
