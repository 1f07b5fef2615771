using Lanlavik.PV.ParcelActivity.Activities.Services;

namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

/// <summary>
/// A form to fill the worked field supply detail of a piece of work.
/// </summary>
public class WorkedFieldSupplyDetail : IWorkedFieldSupplyDetail
{
    /// <summary>
    /// Gets or sets the field identifier.
    /// </summary>
    /// <value>
    /// The field identifier.
    /// </value>
    public Guid FieldId { get; set; }

    /// <summary>
    /// Gets or sets the dose.
    /// </summary>
    /// <value>
    /// The dose.
    /// </value>
    public decimal? Dose { get; set; }

    /// <summary>
    /// Gets or sets the quantity.
    /// </summary>
    /// <value>
    /// The quantity.
    /// </value>
    public decimal? Quantity { get; set; }

    /// <summary>
    /// Gets or sets the display order.
    /// </summary>
    /// <value>
    /// The display order.
    /// </value>
    public int DisplayOrder { get; set; }

    /// <inheritdoc/>
    public Guid SupportId { get; set; }

    /// <inheritdoc/>
    public Guid SupplyId { get; set; }
}
