namespace Lanlavik.PV.Common.Third.Farm.Cuaderno
{
    /// <summary>A preventive measure of the Spanish field notebook as the lists show it.</summary>
    public class LookupPreventiveMeasure
    {
        public short Id { get; set; }

        public string ShortName { get; set; }
    }
}
