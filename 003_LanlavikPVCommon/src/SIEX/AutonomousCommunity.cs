namespace Lanlavik.PV.Common.SIEX
{
    /// <summary>An autonomous community (PV_System.AutonomousCommunity) and the address of one of its SIEX web services.</summary>
    public class AutonomousCommunity
    {
        public short Id { get; set; }

        public string Adress { get; set; }

        public string Name { get; set; }
    }
}
