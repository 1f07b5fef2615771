namespace Lanlavik.PV.Engine.Fertilizing
{
    /// <summary>
    /// Factory qui instancie le moteur approprié 
    /// </summary>
    public static class FertiFactory
    {
        /// <summary>
        /// Always returns an BellatroFertiEngine, whatever debugMode is; the flag is passed through.
        /// </summary>
        public static FertiEngineBase GetEngine(bool debugMode)
        {
            return new BellatroFertiEngine(debugMode);
        }
    }
}
