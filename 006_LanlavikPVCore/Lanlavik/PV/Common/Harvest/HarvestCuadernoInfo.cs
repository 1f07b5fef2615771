namespace Lanlavik.PV.Common.Harvest
{
    /// <summary>Information on a harvest kept for the Spanish field notebook (cuaderno).</summary>
    public class HarvestCuadernoInfo
    {
    }
}
