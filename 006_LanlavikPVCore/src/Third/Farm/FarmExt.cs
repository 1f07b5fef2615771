namespace Lanlavik.PV.Core.Third.Farm
{
    using Lanlavik.PV.Common.Third.Farm;

    /// <summary>
    /// Various extensions for <see cref="Farm"/>.
    /// </summary>
    public static class FarmExt
    {

        /// <summary>
        /// Returns true if the <see cref="Farm">farm</see> is managed (created by the exploitation).
        /// </summary>
        public static bool IsManaged(this Farm farm)
        {
            // Both fields are set, so the farm is managed.
            return farm.Description.PurchaseFarmIdLastChange.HasValue && farm.Description.PurchaseFarmId.HasValue;
        }

        /// <summary>
        /// Returns true if the <see cref="Farm">farm</see> is a purchase farm (created by a seller).
        /// </summary>
        public static bool IsPurchase(this Farm farm)
        {
            // Only the last-change field is set, so the farm is a purchase farm.
            return farm.Description.PurchaseFarmIdLastChange.HasValue && !farm.Description.PurchaseFarmId.HasValue;
        }

        /// <summary>
        /// Returns true if the <see cref="Farm">farm</see> is independent. (Not managed and not a purchase farm)
        /// </summary>
        public static bool IsAutonomous(this Farm farm)
        {
            // Neither field is set, so the farm is autonomous. If only PurchaseFarmId is set, all
            // three methods return false. Description must not be null.
            return !farm.Description.PurchaseFarmIdLastChange.HasValue && !farm.Description.PurchaseFarmId.HasValue;
        }

    }

}
