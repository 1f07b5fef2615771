namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

/// <summary>
/// A form to fill the worked field of a piece of work.
/// </summary>
public class WorkedField
{
    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    public Guid Id { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the worked surface.
    /// </summary>
    /// <value>
    /// The worked surface.
    /// </value>
    public decimal? WorkedSurface { get; set; }

    /// <summary>
    /// Gets or sets the duplicate guidance identifier.
    /// </summary>
    /// <value>
    /// The duplicate guidance identifier.
    /// </value>
    public Guid? DuplicateGuidanceId { get; set; }

    /// <summary>
    /// Gets or sets the guidance identifier.
    /// </summary>
    /// <value>
    /// The guidance identifier.
    /// </value>
    public Guid? GuidanceId { get; set; }

    /// <summary>
    /// Gets or sets the growth stage identifier.
    /// </summary>
    /// <value>
    /// The growth stage identifier.
    /// </value>
    /// <remarks>
    /// Deprecated by Clone guidance.
    /// </remarks>
    public GrowthStage GrowthStage { get; set; }

    /// <summary>
    /// Gets or sets the spe kind identifier.
    /// </summary>
    /// <value>
    /// The spe kind identifier.
    /// </value>
    public Guid? SPEKindId { get; set; }

    /// <summary>
    /// Gets or sets the zonal kind identifier.
    /// </summary>
    /// <value>
    /// The zonal kind identifier.
    /// </value>
    public Guid? ZNTKindId { get; set; }

    /// <summary>
    /// Gets or sets the phenological stage identifier.
    /// </summary>
    /// <value>
    /// The phenological stage identifier.
    /// </value>
    public short? PhenologicalStageId { get; set; }

    /// <summary>
    /// Gets or sets the support order.
    /// </summary>
    /// <value>
    /// The support order.
    /// </value>
    public int? SupportOrder { get; set; }

    /// <summary>
    /// Gets or sets the comment.
    /// </summary>
    /// <value>
    /// The comment.
    /// </value>
    public string? Comment { get; set; }

    /// <summary>
    /// Gets or sets the recognition identifier.
    /// </summary>
    /// <value>
    /// The recognition identifier.
    /// </value>
    public Guid RecognitionId { get; set; }

    /// <summary>
    /// Gets or sets the support identifier.
    /// </summary>
    public Guid SupportId { get; set; }
}
