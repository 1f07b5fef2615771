using Lanlavik.PV.ParcelActivity.Activities.Services;

namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

/// <summary>
/// A form that allow the user to request / consult / modify a SeedPlantActivity.
/// </summary>
public sealed class SeedPlantActivity : SupplyActivity<WorkedFieldSeedPlantDetail>
{
    /// <summary>
    /// Gets or sets the supply code.
    /// </summary>
    public string? SupplyCode { get; set; }

    /// <summary>
    /// Gets or sets the pmg.
    /// </summary>
    public decimal? Pmg { get; set; }

    /// <summary>
    /// Gets or sets the treatment origin identifier.
    /// </summary>
    public short? TreatmentOriginId { get; set; }

    /// <summary>
    /// Gets or sets the treatment date.
    /// </summary>
    public DateTime? TreatmentDate { get; set; }

    /// <summary>
    /// Gets or sets the variety identifier.
    /// </summary>
    public Guid VarietyId { get; set; }

    /// <summary>
    /// Gets or sets the batch number ids.
    /// </summary>
    public List<Guid> BatchNumberIds { get; set; } = [];

    /// <summary>
    /// Gets or sets the batch number codes.
    /// </summary>
    public List<string> BatchNumberCodes { get; set; } = [];
}
