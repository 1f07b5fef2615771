namespace Lanlavik.PV.Common.List.HarvestYear
{
    /// <summary>What the harvest years of a lookup are offered for: the action synthesis (years with plots or actions of
    /// the farms), copying average livestock, adding a harvest year, the output harvest year.</summary>
    public enum HarvestYearUsage
    {
        None = 0,
        ActionSynthesis = 1,
        AverageLivestockCopy = 2,
        AddHarvestYear = 3,
        OutputHarvestYear = 4,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        Management = 5,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Work = 6,
        // The Parcels screens' names: the years of the cadastral plots, of a plot generation, of a partial campaign, and
        // those with a pluriannual rate (numbers chosen past the others).
        CadastralPlot = 7,
        PlotGeneration = 8,
        PartialCampaign = 9,
        WithPluriannualRate = 10
    }
}
