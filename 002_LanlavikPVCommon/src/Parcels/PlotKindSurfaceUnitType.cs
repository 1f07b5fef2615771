namespace Lanlavik.PV.Common.Parcels
{
    /// <summary>The plot kind a surface unit is set for (PlotKindSurfaceUnit.PlotKindId).</summary>
    public enum PlotKindSurfaceUnitType
    {
        Undefined = 0,
        Plot = 1,
        Islet = 2,
        CadastralPlot = 3,
        /// <summary>A classic (agricultural) plot.</summary>
        Classic = Plot,
        CropPlots = 4,
        /// <summary>The surface worked by an action.</summary>
        Worked = 5,
        /// <summary>The surface worked by an action (the action screens' name).</summary>
        WorkedSurfaceKind = Worked,
        /// <summary>The usual plots' unit (the action supplies' name).</summary>
        Normal = Plot,
        /// <summary>The surface of a plot left for spraying outside its buffer zones (ZNT).</summary>
        SPIPBU = 6,
        /// <summary>Any area drawn on the map (ZDH...).</summary>
        Area = 7,
        /// <summary>The surface unit of crop plots and pastoral sheets.</summary>
        Crop = 8,
        /// <summary>The surface unit of SIE (ecological focus areas).</summary>
        SIE = 9,
        /// <summary>The surface unit of plot areas and customized areas.</summary>
        GlobalArea = 10,
        /// <summary>The surface unit of spreading (SPE) plots and the like.</summary>
        SpePlot = 11,
        /// <summary>The surface unit of the plots (the plot kind's).</summary>
        PlotSurfaceUnit = Plot,
        OperationReferenced = 12,
        ParcelUnit = 13,

        // The names the map services give the surface units they read: of the SIE, of other drawn areas, of the
        // cadastral plots, of the spreading units (into which the plots' technical, the islets' legal and the cadastral
        // plots' hectares are converted).
        Surface = SIE,
        Surface1 = Area,
        CadastralPlotSurface = CadastralPlot,
        /// <summary>The part of a cadastral plot a plot works, in the cadastral plots' unit.</summary>
        PlotCadastralPlotWorkedSurface = CadastralPlot,
        Hectare = SpePlot,
        TechnicalHectare = Plot,
        LegalHectare = Islet,
        CadastralHectare = CadastralPlot,
        // The surface unit of the plots' settings, under the names the economic, fertilizing and supply DALs give it when they express a value per surface unit.
        ReferenceUnit = Plot,
        Reference = Plot,
        SurfaceUnit = Plot,
        Ha = Plot,
        Denominator = Plot,
        CropManagement = Plot,
        UserCropInformation = Plot,
        Beech = Plot,
        ConvertToDefaultCurrentLanguageDefaultUnit = Plot,
        // The parcels services' names: the cadastral plots' unit (PlotKindUnit); the unit of the plots a cadastral plot or
        // islet copy creates (their estimated or eligible surface).
        PlotKindUnit = CadastralPlot,
        EstimatedSurface = Plot,
        Eligible = Plot,
        // The names the action DAL gives the surface unit of the plots (their hectares).
        PlotData = Plot,
        // The plot services' names of the plots' unit: of new and linked plots, of the planted grapes (entered, planned,
        // converted for the PC sync) and of the plot DAL's hectares.
        AgriculturalAndNaturalSurfaces = Plot,
        Thumb = Plot,
        PlannedPlot = Plot,
        TraitementPlanSaisie = Plot,
        Conversion = Plot,
        HA = Plot,
        Ares = Plot,
        /// <summary>The reference surface unit the import converts the worked areas with: the plots'.</summary>
        PlotKindCalcul = Plot,
        // The map legends' names: the plot legend's unit (the plot kind's), the ferti plots' own unit (a ferti plot is
        // a plot kind of its own, whose surfaces the ferti legends and prints show with their decimals), the SIE's
        // cultural surface (the crop plots' unit) and the spreading usage surface of the excluded SP areas.
        PlotKind = Plot,
        Ferti = 14,
        Cultural = Crop,
        Utilisation = SpePlot,
        // The spreading screens' names: the spreading units' surface (their gross surface, rounded with its decimals)
        // and the excluded areas' gross parcel surface, all in the spreading plots' unit.
        Spreading = SpePlot,
        Gross = SpePlot,
        GrossSurfaceParcel = SpePlot,
        /// <summary>The hectares of the spreading unit filter's area criterion, in the spreading plots' unit.</summary>
        HectaresCanton = SpePlot,
        /// <summary>The SIE module's name of its surface unit (the SIE's).</summary>
        IAE = SIE,
        /// <summary>The ZDH module's name of its surface unit (that of the areas drawn on the map).</summary>
        PARCEL = Area,
        /// <summary>The spreading exclusion zones' unit (the spreading plots').</summary>
        ExclusionZone = SpePlot,
        /// <summary>The ZNT excluded areas' unit (the agricultural plots').</summary>
        Agricol = Plot,
        // The names the Parcels screens of the client give (008 src/Parcels): numbers past the last.
        Cadastral = 15,
        Domain = 16,
        Farmland = 17,
        GapDifferenceSurface = 18,
        Grape = 19,
        PlotSurface = 20,
        Treated = 21,
        WorkProvision = 22,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        Api = 26,
        Conventional = 27,
        DefaultRefPlotKindId = 28,
        DoseSurface = 29,
        MainPlot = 30,
        MainSurface = 31,
        PlotKindSurface = 32,
        PlotUnit = 33,
        Silo = 23,
        SurfaceTotalAgricole = 24,
        Vineyard = 25,
        /// <summary>The unit the plot surface kind lookup shows its surfaces in (hectares of 10,000 m²): the plots'.</summary>
        Surface10000 = Plot,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        PlotKindSurfaceUnitType_Ha = 34,
        MoweableArea = 35,
        SpecificPrinting = 36,
        // The unit settings screen's names of the four kinds it lists, each shown by the right of its objects: the plots
        // ("4"), the islets ("24"), the cadastral plots ("181") and the spreading units ("261").
        Parcel = Plot,
        Input = Islet,
        Yield = CadastralPlot,
        SalesAndPurchase = SpePlot,
        /// <summary>The surface unit of the Wanaka orders' plots (their decimals format the orders' surfaces).</summary>
        Decimal = Plot
    }
}
