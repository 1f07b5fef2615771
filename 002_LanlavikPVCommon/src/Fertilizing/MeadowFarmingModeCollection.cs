/*
 * A named list type of MeadowFarmingMode entries, behaving as a plain List.
 */
namespace Lanlavik.PV.Common.Fertilizing
{
    public class MeadowFarmingModeCollection : System.Collections.Generic.List<MeadowFarmingMode>
    {
    }
}
