using Lanlavik.PV.ParcelActivity.Activities.Services;

namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

/// <summary>
/// A form that allow the user to request / consult / modify a SupplyActivity.
/// </summary>
/// <typeparam name="T">Type of the workedfield detail</typeparam>
/// <seealso cref="Lanlavik.PV.ParcelActivity.Activities.BusinessEntities.SupplyActivityBase" />
public class SupplyActivity<T> : SupplyActivityBase
    where T : IWorkedFieldSupplyDetail
{
    /// <summary>
    /// Gets or sets the worked field details.
    /// </summary>
    /// <value>
    /// The worked field details.
    /// </value>
    public virtual List<T>? WorkedFieldDetails { get; set; }
}
