namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Categories of supplies (one type for 002 and 006: Undefined and Other name None and OtherSupply); powers of two so that categories combine (as in the parcel activity part: Phyto 1, Seed 2, Fertilizer 4, Other 8).</summary>
    [System.Flags] public enum SupplyCategories : long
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
        // Names the supply, fertilizing and economic screens use; the next free bits.
        AgriSuplly = 512,
        Agricultural = 1024,
        Disinfectant = 2048,
        Fertilize = 4096,
        FertilizerTreatment = 8192,
        Fertilizing = 16384,
        Item = 32768,
        Liquid = 65536,
        Pharmaceutical = 131072,
        Residue = 262144,
        Robot = 524288,
        SansPrincipe = 1048576,
        SeedTreatment = 2097152,
        Soil = 4194304,
        SupplyOther = 8388608,
        VegetalProducts = 16777216,
        Water = 33554432,
        WaterFertilizer = 67108864,
        Waterway = 134217728,
        Animal = 2147483648,
        AnimalFood = 4294967296,
        Apport = 8589934592,
        Effluent = 17179869184,
        Elt = 34359738368,
        ExogenousOrganicMatters = 68719476736,
        FR_MINERALE = 137438953472,
        Input = 274877906944,
        MTEffluent = 549755813888,
        MineralFertilizer = 1099511627776,
        OtherSupplies = 2199023255552,
        Packaging = 4398046511104,
        PhytoTreatment = 8796093022208,
        Plant = 17592186044416,
        ProductFertilizer = 35184372088832,
        ProductionInput = 70368744177664,
        RAC = 140737488355328,
        RawMaterial = 281474976710656,
        UniqueCost = 268435456,
        UnstoredSupplyOrStoredFunctionsAndThirds = 536870912,
        Variety = 1073741824,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Consumable = OtherSupply,
        Default = None,
        OrganicFertilizer = Fertilizer,
        OtherProduct = OtherSupply,
        Product = All,
        WaterElement = 562949953421312,
        Care = 1125899906842624,
        Feedingpart = 2251799813685248,
        Feedstuff = 4503599627370496,
        Manuring = 9007199254740992,
        Mineral = 18014398509481984,
        Pill = 36028797018963968,
        // The action generation's names: connection (brancement) supplies and fermented manure (the next free bits).
        Brancement = 72057594037927936,
        FermentedManure = 144115188075855872
    }
}
