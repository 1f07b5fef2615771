namespace Lanlavik.PV.Common.Third.Farm.Cuaderno
{
    /// <summary>A preventive measure of a farm's field notebook.</summary>
    public class PreventiveMeasureInfo
    {

    }
}
