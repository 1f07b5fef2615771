namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

/// <summary>
/// A form that allow the user to request / consult / modify a phytoActivity.
/// </summary>
public class PhytoActivity : SupplyActivity<WorkedFieldPhytoDetail>
{
    /// <summary>
    /// Gets or sets the supply code.
    /// </summary>
    public string? SupplyCode { get; set; }

    /// <summary>
    /// Gets or sets the single identifier code.
    /// </summary>
    public string? SingleIdCode { get; set; }

    /// <summary>
    /// Gets or sets the target.
    /// </summary>
    public PhytoActivityTarget? Target { get; set; }

    /// <summary>
    /// Gets or sets the treatment kind.
    /// </summary>
    public PhytoActivityTreatmentKind? TreatmentKind { get; set; }
}
