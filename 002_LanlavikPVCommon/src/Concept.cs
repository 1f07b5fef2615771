namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Business concept (kind of entity) a setting, a characteristic, an import or a trace belongs to; its name completes
    /// the resource keys of the import log titles.
    /// </summary>
    public enum Concept
    {
        None = 0,
        Plot = 1,
        ActionComputed = 2,
        // The numbers below are chosen here (the first commit names these concepts but gives no numbers).
        Farm = 3,
        Crop = 4,
        Harvest = 5,
        Equipment = 6,
        Eqi = Equipment,
        Operation = 7,
        OperationTechnical = 8,
        OperationCategory = 9,
        FarmLabor = 10,
        Tasks = 11,
        AnimalCategory = 14,
        Unit = 15,
        Phyto = 16,
        // The names the printing requests give the grouping of the farm-labour and equipment reports: each is the
        // concept whose columns the report groups by in the DAL (plot, operation, crop, per person or equipment).
        PLOT = OperationCategory,
        PLOTOPERATION = Tasks,
        CROP = Harvest,
        Synthese = FarmLabor,
        Employee = FarmLabor,
        MATERIEL = Operation,
        INTERVENTION = OperationTechnical,
        CropField = Crop,
        NONE = None,
        Action = 17,
        PlotMap = 18,
        FertiPlot = 19,
        Fertilizer = 20,
        BurryingDelay = 21,
        BurryingMode = 22,
        SoilAnalysis = 23,
        OtherSupply = 24,
        StiEquipment = 25
    }
}
