namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

/// <summary>
/// A form that allow the user to request / consult / modify a fertiActivity.
/// </summary>
public class FertiActivity : SupplyActivity<WorkedFieldFertilizerDetail>
{
    /// <summary>
    /// Gets or sets the Id of the fertilizer kind.
    /// </summary>
    public int FertilizerKindId { get; set; }

    /// <summary>
    /// Gets or sets the fertilizer application method.
    /// </summary>
    public short? FertilizerApplicationMethodId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the fertilizer is sludge.
    /// </summary>
    public bool? SludgeApplication { get; set; }

    /// <summary>
    /// Gets or sets the value indicate what kind of R10 and in what quantity.
    /// </summary>
    public string? R10Waste { get; set; }

    /// <summary>
    /// Gets or sets the producer of the fertilizer.
    /// </summary>
    /// <value>
    /// The producer identifier.
    /// </value>
    public Guid? ProducerId { get; set; }
}
