namespace Lanlavik.PV.Common
{
    /// <summary>Fertilising elements (PV.FertiPlotResult.FertiElementId, PV.FertiMethod.FertiElementId).</summary>
    public enum FertiElements
    {
        Undefined = 0,
        /// <summary>Organic nitrogen.</summary>
        NOrganicO = 1
    }
}
