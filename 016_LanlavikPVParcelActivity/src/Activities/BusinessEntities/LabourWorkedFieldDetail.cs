namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

/// <summary>
/// A form to fill the worked field labour detail of a piece of work.
/// </summary>
public class LabourWorkedFieldDetail
{
    /// <summary>
    /// Gets or sets the field identifier.
    /// </summary>
    /// <value>
    /// The field identifier.
    /// </value>
    public Guid FieldId { get; set; }

    /// <summary>
    /// Gets or sets the labour identifier.
    /// </summary>
    /// <value>
    /// The labour identifier.
    /// </value>
    public Guid SupportId { get; set; }

    /// <summary>
    /// Gets or sets the duration.
    /// </summary>
    /// <value>
    /// The duration.
    /// </value>
    public decimal Duration { get; set; }

    /// <summary>
    /// Gets or sets the display order.
    /// </summary>
    /// <value>
    /// The display order.
    /// </value>
    public int? DisplayOrder { get; set; }

    /// <summary>
    /// Gets or sets the piece work quantity.
    /// </summary>
    /// <value>
    /// The piece work quantity.
    /// </value>
    public decimal PieceWorkQuantity { get; set; }
}
