namespace Lanlavik.PV.Common.Third.Farm.Cuaderno
{
    /// <summary>A preventive measure of a farm's field notebook.</summary>
    public class PreventiveMeasureInfo
    {
        public short PreventiveMeasureId { get; set; }

        /// <summary>Efficiency of the measure; none when null.</summary>
        public short? MeasureEfficiencyId { get; set; }
    }
}
