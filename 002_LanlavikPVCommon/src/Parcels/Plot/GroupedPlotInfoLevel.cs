namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// The section of the plots a grouped plot entry updates (InputPlotService.UpdatePlotsWithGroupedPlot dispatches on
    /// it). The client's screens and the server's updater name some sections differently; each of those names stands
    /// for the section the updater handles with the same fields.
    /// </summary>
    public enum GroupedPlotInfoLevel
    {
        /// <summary>The plot's description (islet, block, farming practice, comments...).</summary>
        Header = 0,

        /// <summary>The main crop.</summary>
        Crop = 1,

        /// <summary>The secondary crop: on main plots, one secondary plot is added to each.</summary>
        CropIntention = 2,

        /// <summary>The next crop of the main plots and the crop of their linked undersown plots.</summary>
        NextCrop = 3,

        /// <summary>The crop of the linked perennial (previous undersown) plots.</summary>
        ILOPerennialCrop = 4,

        /// <summary>The soil (kind, analyses, remains, OAD).</summary>
        SoilData = 5,

        /// <summary>The Cuaderno de campo data (advice mode, specific area, water point...).</summary>
        CuadernoDeCampo = 6,

        /// <summary>The farm book: production kind, N needs and intakes, planned rotation, soil conservation.</summary>
        FarmBookPlannedRotationAndBookPreventiveActions = 7,

        /// <summary>The additional information (holding reference).</summary>
        FarmBookIrrigationGreenFertilizersAndMineralizations = 8,

        /// <summary>The PAC data.</summary>
        PACPlotSpecification = 9,

        /// <summary>The PER data.</summary>
        PERPlotSpecification = 10,

        /// <summary>The plot specifications.</summary>
        PlotSpecification = 11,

        /// <summary>The ZNT reductions.</summary>
        ZNTedSurfaces = 12,

        /// <summary>The Mileos data.</summary>
        MileosPlotData = 13,

        All = 14,
        ApplicationMain = 15,
        ApplicationZNT = 16,
        ApplicationCatchCrop = 17,
        ApplicationBalanceN = 18,
        DosageFertilizationReport = 19,
        Fertigation = 20,
        Harvest = 21,
        PrevHarvest = 22,
        OverPrevHarvest = 23,
        PostHarvest = 24,
        Detail = 25,
        DetailPPVE = 26,
        DestructionCropping = 27,
        DestructionCroppingWithCropDefaultValues = 28,
        MainAndSecondaryCropping = 29,
        MainAndSecondaryCroppingWithCropDefaultValues = 30,

        // The client's names of the sections above.
        Description = Header,
        MainCrop = Crop,
        SecondaryCrop = CropIntention,
        NextUndersownCrop = NextCrop,
        UndersownCropNext = NextCrop,
        PreviousUndersownCrop = ILOPerennialCrop,
        UndersownCropFall = ILOPerennialCrop,
        Soil = SoilData,
        LogBook = CuadernoDeCampo,
        FarmBook = FarmBookPlannedRotationAndBookPreventiveActions,
        Farmbook = FarmBookPlannedRotationAndBookPreventiveActions,
        AdditionalInformation = FarmBookIrrigationGreenFertilizersAndMineralizations,
        AdditionalInfo = FarmBookIrrigationGreenFertilizersAndMineralizations,
        PAC = PACPlotSpecification,
        Pac = PACPlotSpecification,
        PER = PERPlotSpecification,
        Per = PERPlotSpecification,
        Specification = PlotSpecification,
        Specifications = PlotSpecification,
        ON23 = PlotSpecification,
        ON = PlotSpecification,
        ZNT = ZNTedSurfaces,
        Mileos = MileosPlotData,
        MileosTelepac = MileosPlotData,
    }
}
