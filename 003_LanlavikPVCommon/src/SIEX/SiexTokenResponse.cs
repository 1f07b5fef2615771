namespace Lanlavik.PV.Common.SIEX
{
    /// <summary>The answer of the SIEX token service, when wrapped.</summary>
    public class SiexTokenResponse
    {
        public Resultado Resultad { get; set; }
    }
}
