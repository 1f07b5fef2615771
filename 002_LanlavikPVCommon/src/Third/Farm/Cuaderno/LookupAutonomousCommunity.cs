namespace Lanlavik.PV.Common.Third.Farm.Cuaderno
{
    /// <summary>A regional community of the Spanish field notebook as the lists show it.</summary>
    public class LookupAutonomousCommunity
    {
        public short Id { get; set; }

        public string Name { get; set; }

        public string SiexCode { get; set; }
    }
}
