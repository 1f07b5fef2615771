namespace Lanlavik.PV.Core.Spotifarm.Biomass
{
    /// <summary>A biomass error: its code. A code converts to the error it names.</summary>
    public class BiomassError
    {
        public BiomassError(BiomassErrorCode code)
        {
            Error = code;
        }

        public BiomassErrorCode Error { get; }

        /// <summary>The code as a business error number.</summary>
        public int ErrorCode => (int)Error;

        public static implicit operator BiomassError(BiomassErrorCode code)
        {
            return new BiomassError(code);
        }
    }
}
