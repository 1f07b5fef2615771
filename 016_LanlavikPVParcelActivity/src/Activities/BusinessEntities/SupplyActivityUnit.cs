using Lanlavik.PV.ParcelActivity.Activities.Enums;

namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

/// <summary>
/// A form that allow the user to request / consult a SupplyActivityUnit.
/// </summary>
public class SupplyActivityUnit
{
    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Gets or sets the kind.
    /// </summary>
    public int Kind { get; set; }

    /// <summary>
    /// Gets or sets the conversion.
    /// </summary>
    public decimal? Conversion { get; set; }

    /// <summary>
    /// Gets or sets the symbol.
    /// </summary>
    public string? Symbol { get; set; }

    /// <summary>
    /// Gets or sets the unit kind.
    /// </summary>
    /// <value>
    /// The unit kind.
    /// </value>
    public UnitKinds UnitKind { get; set; }
}
