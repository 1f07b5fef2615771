namespace Lanlavik.PV.Common.RSH
{
    /// <summary>What the RSH request says of its sender: the application version and the origin of the diagnosis.</summary>
    public class CynebexQualityRshInputGlobal
    {
        public string AppVersion { get; set; }

        public string DiagOrigin { get; set; }
    }
}
