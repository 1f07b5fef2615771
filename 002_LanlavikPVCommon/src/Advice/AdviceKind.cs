namespace Lanlavik.PV.Common.Advice
{
    /// <summary>Kind of an advice: from a fertilization plan, from a decision tool (OAD), or other.</summary>
    public enum AdviceKind
    {
        None = 0,
        FertiPlot = 1,
        OAD = 2,
        Other = 3,
        Unknown = 4,
        Spreading = 5,
        Ferti = FertiPlot,
        Real = 6,
        /// <summary>The advice computed for the fertilizing plots (the ferti plots' advice the actions' queries join).</summary>
        Computation = FertiPlot,
        /// <summary>The directive and forecast advices sent to devices (numbers chosen).</summary>
        Directive = 7,
        Forecast = 8,
        /// <summary>The fertilization advices the ferti upgrade reads and FertiDalService counts (those of the ferti plots).</summary>
        Fertilization = FertiPlot,
        Fertiliser = FertiPlot,
        /// <summary>The advice whose actions are applied (the action DAL's advised actions): the ferti plots' one.</summary>
        Application = FertiPlot,
        /// <summary>An advice of the harvest (the map module's copy of objects to a harvest sheet).</summary>
        Harvest = 9,
        /// <summary>The electronic fertilizing plan (the plot DAL's burying-mode filter on the ferti plots' advice).</summary>
        Electronic = FertiPlot,
        /// <summary>The fertilizing advice the plot merge checks closed before it saves the merged ferti plots.</summary>
        Commontools = FertiPlot,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        OperationRated = 10,
        Standard = 11,
        Miscellaneous = 12,
        /// <summary>The spreading unit module's name of the spreading advice.</summary>
        SpreadingAdvice = Spreading
    }
}
