namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

/// <summary>
/// A form to fill the phytosanitary stage of a piece of work.
/// </summary>
/// <remarks>
/// Deprecated by Clone guidance.
/// </remarks>
public class GrowthStage
{
    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    public string? Name { get; set; }
}
