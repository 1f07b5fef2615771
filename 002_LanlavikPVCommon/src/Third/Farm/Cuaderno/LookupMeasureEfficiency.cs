namespace Lanlavik.PV.Common.Third.Farm.Cuaderno
{
    /// <summary>An efficiency of a preventive measure of the Spanish field notebook as the lists show it.</summary>
    public class LookupMeasureEfficiency
    {
        public short Id { get; set; }

        public string Name { get; set; }
    }
}
