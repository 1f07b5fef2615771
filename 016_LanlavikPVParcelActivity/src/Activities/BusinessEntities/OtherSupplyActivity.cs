using Lanlavik.PV.ParcelActivity.Activities.Services;

namespace Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;

/// <summary>
/// A form that allow the user to request / consult / modify a othersupplyactivity.
/// </summary>
/// <seealso cref="Lanlavik.PV.ParcelActivity.Activities.BusinessEntities.SupplyActivity&lt;WorkedFieldOtherSupplyDetail&gt;" />
public class OtherSupplyActivity : SupplyActivity<WorkedFieldOtherSupplyDetail>
{
}
