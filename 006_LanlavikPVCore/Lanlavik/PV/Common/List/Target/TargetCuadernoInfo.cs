namespace Lanlavik.PV.Common.List.Target
{
    /// <summary>Information on a target kept for the Spanish field notebook (cuaderno).</summary>
    public class TargetCuadernoInfo
    {
        /// <summary>Code of the target in the SIEX declarations.</summary>
        public string SiexCode { get; set; }
    }
}
