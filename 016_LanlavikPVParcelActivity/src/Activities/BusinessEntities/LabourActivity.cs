namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

/// <summary>
/// A form that allow the user to request / consult / modify a labourActivity.
/// </summary>
public class LabourActivity
{
    /// <summary>
    /// Gets or sets the third identifier.
    /// </summary>
    /// <value>
    /// The third identifier.
    /// </value>
    public Guid ThirdId { get; set; }

    /// <summary>
    /// Gets or sets the worked field details.
    /// </summary>
    /// <value>
    /// The worked field details.
    /// </value>
    public List<LabourWorkedFieldDetail> WorkedFieldDetails { get; set; }
}
