using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>Kinds of operation (stored as OperationKindId).</summary>
    public enum OperationKinds
    {
        /// <summary>No kind chosen (an action filter on every kind).</summary>
        None = 0,
        Tillage = 1,
        Seeding = 2,
        Sowing = Seeding,
        SupplyApplication = 3,
        Fertilizer = SupplyApplication,
        TreatmentApplication = 4,
        Treatment = TreatmentApplication,
        Phyto = TreatmentApplication,
        Harvest = 5,
        Harvesting = Harvest,
        Maintenance = 6,
        Other = 7,
        SurfaceByFarmLabor = 8,
        SurfaceByMaterial = 9,
        /// <summary>Work on the ground of a plot (the supply diagnosis checks the supplies of these actions).</summary>
        GroundOperation = 10,
        /// <summary>An application on the plants.</summary>
        OnPlant = 11,
        /// <summary>An application on the soil.</summary>
        OnSoil = 12,
        Fertilisation = 14,
        /// <summary>An action entered by hand with no operation of the list (left out of the operation legend); number chosen.</summary>
        ManualAction = 13,
        MineralDispersion = SupplyApplication,
        OrganicDispersion = SupplyApplication,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        Action = 15,
        Intake = 16,
        APD = 38,
        ApplyFertilizerProduct = 39,
        ApplySoilMulcher = 17,
        Chaulage = 18,
        Chopping = 19,
        CompleteExport = 20,
        Destruction = 21,
        Epandage = 22,
        Irrigation = 23,
        Modified = 24,
        New = 25,
        Nitrogen = 26,
        PartialExport = 27,
        PhytosanitaryTreatment = 28,
        Planting = 29,
        PostTreatments = 30,
        Preparation = 31,
        PriseEnCompteDuNDP = 32,
        Pulverisation = 33,
        Realization = 34,
        Ressuyage = 35,
        WastewaterSpreading = 36,
        Water = 37,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Application = 40,
        AssolementChange = 41,
        DraftOperation = 42,
        Fertilization = 43,
        FertilizingMaterialSpreading = 44,
        LinkedConcept256 = 45,
        Work = 46,
        /// <summary>No operation kind (the plot screen's actions opened without one).</summary>
        Undefined = None
    }
}
