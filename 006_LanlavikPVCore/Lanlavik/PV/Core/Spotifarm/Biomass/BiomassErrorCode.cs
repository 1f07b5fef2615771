namespace Lanlavik.PV.Core.Spotifarm.Biomass
{
    /// <summary>Why Spotifarm gave no biomass for a plot.</summary>
    public enum BiomassErrorCode
    {
        NoResponseFromAPI,
        SpotifarmUserNotManageFarm,
        SpotifarmUnknownUserAuthenticated,
        UnknownPlot,
        MissingBiomass,
        NoBiomassData,
        PlotNotFound,
        PlotNotFoundInResult,
        UpdateBiomassFailed,
        LoadBioDefaultProcFailed,
        /// <summary>The biomass given could not be saved on the plot.</summary>
        DataErrorOnPatch
    }
}
