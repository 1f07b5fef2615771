/*
 * Decides annual-criteria exemption from five precomputed farm values.
 */
namespace Lanlavik.PV.Engine.DataAccess.PAC
{
    public static class PACAnnualAndPluriannualCriteriaRule
    {
        public static readonly decimal GetMaxPercent = 65;

        public static bool GetIsExempted(bool isSAUFullOrganicConduct, decimal arableSurface, decimal usedAgriSurfaceWithPayment, decimal arableSurfaceForSomeCropCategories, decimal usedAgriSurfaceForRiceAndPasture)
        {
            // Requires a positive paid surface plus any one condition; the earlier tests
            // short-circuit before each division, so no divisor is zero. Example: 160000 of 200000
            // arable gives 0.8, which is exempt.
            if (usedAgriSurfaceWithPayment > 0 &&
                (isSAUFullOrganicConduct || arableSurface <= 100000 || (arableSurfaceForSomeCropCategories / arableSurface) >= 0.75m || (usedAgriSurfaceForRiceAndPasture / usedAgriSurfaceWithPayment) >= 0.75m))
            {
                return true;
            }
            return false;
        }
    }
}
