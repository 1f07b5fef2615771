namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>PLVH (plant and livestock health) data of a farm.</summary>
    public class FarmPLVH
    {

    }
}
