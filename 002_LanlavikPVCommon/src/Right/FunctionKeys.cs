namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Ids of the functions (rights) the plot screen asks the function manager for by name. Each is the id the
    /// neighbouring screens check with the same meaning: the islet screen's plot, islet, cadastral and secondary objects
    /// wizard imports ("4", "24", "181", "170" for the team's objects and "171" for the farm's), the grouped plot screen's
    /// islet and soil analysis sections ("24", "6"), the spreading units' exclusion cause import ("185"), the map's farm
    /// aspect ("20"), and the intra-plot right ("228", the base of the computed intra-plot function).
    /// </summary>
    public static class FunctionKeys
    {
        /// <summary>The plots.</summary>
        public const string PLOT = "4";

        /// <summary>The farms.</summary>
        public const string FARM = "20";

        /// <summary>The islets (field blocks).</summary>
        public const string ISLET = "24";

        /// <summary>The soil analyses.</summary>
        public const string SOIL_ANALYSIS = "6";

        /// <summary>The cadastral plots (their import from the cadastre).</summary>
        public const string CADASTRAL = "181";

        /// <summary>The secondary objects shared by the team (linked at its level).</summary>
        public const string TRANSVERSE_SECONDARY_OBJECT = "170";

        /// <summary>The secondary objects of a farm.</summary>
        public const string FARM_SECONDARY_OBJECT = "171";

        /// <summary>The exclusion causes (of the spreading plans).</summary>
        public const string TRANSVERSE_EXCLUSION_CAUSE = "185";

        /// <summary>The intra-plot data sources (the intra-plot right).</summary>
        public const string INTRA_PLOT_DATA_SOURCE = "228";

        // The plot screen's generation of the plots of a year and the functions of the foreign islets' section (the
        // location of the plot, the land lease detail, the farm premium refund, agroforestry): ids chosen past those used.

        /// <summary>The generation of the plots of a year from another's.</summary>
        public const string GENERATE_PLOTS = "340";

        /// <summary>The location of a plot (of a foreign islet).</summary>
        public const string PLOT_LOCATION = "341";

        /// <summary>The detail of the land lease of a plot.</summary>
        public const string LAND_LEASE_DETAIL = "342";

        /// <summary>The refund of the farm premium of a plot.</summary>
        public const string REFUND_FARM_PREMIUM = "343";

        /// <summary>The agroforestry of a plot.</summary>
        public const string AGROFORESTRY = "344";
    }
}
