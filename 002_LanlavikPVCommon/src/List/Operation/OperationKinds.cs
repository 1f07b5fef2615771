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
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Application = 15,
        AssolementChange = 16,
        DraftOperation = 17,
        Fertilization = 18,
        FertilizingMaterialSpreading = 19,
        LinkedConcept256 = 20,
        Work = 21
    }
}
