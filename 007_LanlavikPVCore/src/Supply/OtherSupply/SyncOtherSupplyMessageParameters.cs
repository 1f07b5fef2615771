/*
 * Message parameters for OtherSupply sync, adding nothing to the supply parameters.
 */
namespace Lanlavik.PV.Core.Supply.OtherSupply
{
    public class SyncOtherSupplyMessageParameters : SyncSupplyMessageParameters
    {
    }
}
