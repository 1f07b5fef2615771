namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Categories of supplies (one type for 002 and 006: Undefined and Other name None and OtherSupply); powers of two so that categories combine (as in the parcel activity part: Phyto 1, Seed 2, Fertilizer 4, Other 8).</summary>
    [System.Flags] public enum SupplyCategories
    {
        None = 0,
        Undefined = None,
        /// <summary>No category known: a supply lookup by ids that restricts no category.</summary>
        Unknown = None,
        Phyto = 1,
        Seed = 2,
        Fertilizer = 4,
        OtherSupply = 8,
        Other = OtherSupply,
        All = Phyto | Seed | Fertilizer | OtherSupply,
        /// <summary>Solid fertilizer product (the data type of a fertilizer supply's product).</summary>
        FertiProductSolid = 16,
        SEEDS = Seed,
        FERTILIZER = Fertilizer,
        OTHERS_INPUT = OtherSupply,
        PHYTO = Phyto,

        // The names the engine's farm-labour and crop-action loads give the categories.
        Fert = Fertilizer,
        Ferti = Fertilizer,
        Seeds = Seed,
        Others = OtherSupply,
        ProtectFluid = 32,
        FertilizerSupply = Fertilizer,
        Phytosanitary = Phyto,
        /// <summary>The planting supplies (seeds and plants), as the ferti upgrade loads the sowing actions.</summary>
        Planting = Seed,
        /// <summary>The equipment the export's right check names beside the supplies (it never asks for it); number chosen.</summary>
        Equipment = 64,
        // The names the action DALs give the categories: every supply, and the Spanish notebook's (Cuaderno)
        // fertilizers, plant protection products, amendments and substrates (the last two bits of their own).
        Supply = All,
        Fertilizers = Fertilizer,
        PlantProtection = Phyto,
        Amendments = 256,
        Substrate = 128,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Consumable = OtherSupply,
        Default = None,
        OrganicFertilizer = Fertilizer,
        OtherProduct = OtherSupply,
        Product = All,
        WaterElement = 512
    }
}
