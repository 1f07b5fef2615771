using Lanlavik.PV.Core.Supply;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
	/// <summary>
	/// Input parameters for sync fertilizer.
	/// </summary>
	public class SyncFertilizerMessageParameters : SyncSupplyMessageParameters
	{
	}
}
