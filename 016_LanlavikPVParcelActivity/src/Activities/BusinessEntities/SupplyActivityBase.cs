using System;

namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

/// <summary>
/// A form that allow the user to request / consult / modify a SupplyActivity.
/// </summary>
public abstract class SupplyActivityBase
{
    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets the referential identifier.
    /// </summary>
    public Guid? ReferentialId { get; set; }

    /// <summary>
    /// Gets or sets the name of the referential.
    /// </summary>
    public string? ReferentialName { get; set; }

    /// <summary>
    /// Gets or sets the farm group identifier.
    /// </summary>
    public Guid? FarmGroupId { get; set; }

    /// <summary>
    /// Gets or sets the unit.
    /// </summary>
    public SupplyActivityUnit? Unit { get; set; }

    /// <summary>
    /// Gets or sets the supply category.
    /// </summary>
    public int SupplyCategory { get; set; }

    /// <summary>
    /// Gets or sets the name of the family.
    /// </summary>
    public string? FamilyName { get; set; }

    /// <summary>
    /// Gets or sets the comment.
    /// </summary>
    /// <value>
    /// The comment.
    /// </value>
    public string? Comment { get; set; }
}
