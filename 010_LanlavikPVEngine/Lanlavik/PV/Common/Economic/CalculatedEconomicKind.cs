/*
 * Gives each computed economic item a fixed Guid through EnumValueDescription, whose first
 * argument repeats the member name. NotComputedItem is set to 0, and every later member takes the
 * next number by its position. The numbers therefore depend on declaration order, while each Guid
 * stays with its member through the attribute. After NotComputedItem the members run in ordinal,
 * case-sensitive name order, which is why uppercase names such as FARMLABOR sort before
 * FamilyHours. Every id here starts with c, and every MainEconomicItemKind id starts with e, so
 * the two enums never share an id.
 */
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Economic
{
    /// <summary>
    /// The computed items of the economic margin hierarchy (EconomicItemHierarchy), NotComputedItem marking a root.
    /// Each item's id is the data value of its member (a PV.EconomicItem row). Those rows are not in the first commit, so
    /// the Guids here are chosen (fixed, one per member) so that EconomicItemHierarchy can build its items.
    /// </summary>
    public enum CalculatedEconomicKind
    {
        /// <summary>
        /// As the 0 value, NotComputedItem is also default(CalculatedEconomicKind), so a field of
        /// this type that is never assigned reads as the root marker rather than as a computed
        /// item.
        /// </summary>
        [EnumValueDescription("NotComputedItem", "c0000000-0000-0000-0000-000000000001")]
        NotComputedItem = 0,
        /// <summary>
        /// In every attribute the first argument spells the member name exactly, so renaming a
        /// member means changing that string as well to keep the two matching.
        /// </summary>
        [EnumValueDescription("Action", "c0000000-0000-0000-0000-000000000002")]
        Action,
        [EnumValueDescription("AnimalFood", "c0000000-0000-0000-0000-000000000003")]
        AnimalFood,
        /// <summary>
        /// This member's numeric value is 3, from its place after AnimalFood; the number in its
        /// name plays no part in the value.
        /// </summary>
        [EnumValueDescription("CALCULATED_ECONOMIC_KIND_16", "c0000000-0000-0000-0000-000000000004")]
        CALCULATED_ECONOMIC_KIND_16,
        [EnumValueDescription("CAvailable", "c0000000-0000-0000-0000-000000000005")]
        CAvailable,
        [EnumValueDescription("ChemicalFertilizerCost", "c0000000-0000-0000-0000-000000000006")]
        ChemicalFertilizerCost,
        [EnumValueDescription("ChemicalPhytoCost", "c0000000-0000-0000-0000-000000000007")]
        ChemicalPhytoCost,
        [EnumValueDescription("ContractorWorks", "c0000000-0000-0000-0000-000000000008")]
        ContractorWorks,
        [EnumValueDescription("CostAssessment", "c0000000-0000-0000-0000-000000000009")]
        CostAssessment,
        /// <summary>
        /// The last Guid group counts up by one per member in declaration order, written with
        /// decimal digits, so 000000000009 is followed by 000000000010; a new member needs a Guid
        /// used by no other member of either enum.
        /// </summary>
        [EnumValueDescription("DirectMargin", "c0000000-0000-0000-0000-000000000010")]
        DirectMargin,
        /// <summary>
        /// Equipment and Equipments are separate members with separate ids; the plural is not an
        /// alias of the singular.
        /// </summary>
        [EnumValueDescription("Equipment", "c0000000-0000-0000-0000-000000000011")]
        Equipment,
        [EnumValueDescription("Equipments", "c0000000-0000-0000-0000-000000000012")]
        Equipments,
        /// <summary>
        /// FARMLABOR, FarmLabor, Farmlabor and Farmlabors are four distinct members whose names
        /// differ only by case or a trailing s, each with its own Guid; a lookup by name string
        /// must compare case-sensitively, or the first three would match one another.
        /// </summary>
        [EnumValueDescription("FARMLABOR", "c0000000-0000-0000-0000-000000000013")]
        FARMLABOR,
        [EnumValueDescription("FamilyHours", "c0000000-0000-0000-0000-000000000014")]
        FamilyHours,
        [EnumValueDescription("FarmInput", "c0000000-0000-0000-0000-000000000015")]
        FarmInput,
        [EnumValueDescription("FarmLabor", "c0000000-0000-0000-0000-000000000016")]
        FarmLabor,
        [EnumValueDescription("Farmlabor", "c0000000-0000-0000-0000-000000000017")]
        Farmlabor,
        [EnumValueDescription("Farmlabors", "c0000000-0000-0000-0000-000000000018")]
        Farmlabors,
        [EnumValueDescription("Fertilizer", "c0000000-0000-0000-0000-000000000019")]
        Fertilizer,
        [EnumValueDescription("Fuel", "c0000000-0000-0000-0000-000000000020")]
        Fuel,
        [EnumValueDescription("FuelLubricant", "c0000000-0000-0000-0000-000000000021")]
        FuelLubricant,
        [EnumValueDescription("GrossMargin", "c0000000-0000-0000-0000-000000000022")]
        GrossMargin,
        [EnumValueDescription("GrossProduction", "c0000000-0000-0000-0000-000000000023")]
        GrossProduction,
        [EnumValueDescription("HARVEST", "c0000000-0000-0000-0000-000000000024")]
        HARVEST,
        [EnumValueDescription("INPUT", "c0000000-0000-0000-0000-000000000025")]
        INPUT,
        [EnumValueDescription("InputsUsedCost", "c0000000-0000-0000-0000-000000000026")]
        InputsUsedCost,
        [EnumValueDescription("LabourCost", "c0000000-0000-0000-0000-000000000027")]
        LabourCost,
        [EnumValueDescription("MATERIAL", "c0000000-0000-0000-0000-000000000028")]
        MATERIAL,
        [EnumValueDescription("MachineAndLabour", "c0000000-0000-0000-0000-000000000029")]
        MachineAndLabour,
        [EnumValueDescription("MachineHours", "c0000000-0000-0000-0000-000000000030")]
        MachineHours,
        [EnumValueDescription("MachinesCost", "c0000000-0000-0000-0000-000000000031")]
        MachinesCost,
        /// <summary>
        /// MainEconomicItem is a member of this enum with its own c-prefixed id, separate from
        /// every MainEconomicItemKind value.
        /// </summary>
        [EnumValueDescription("MainEconomicItem", "c0000000-0000-0000-0000-000000000032")]
        MainEconomicItem,
        [EnumValueDescription("Maintenance", "c0000000-0000-0000-0000-000000000033")]
        Maintenance,
        [EnumValueDescription("Margin", "c0000000-0000-0000-0000-000000000034")]
        Margin,
        [EnumValueDescription("OPERATING_CHARGE_HARVEST", "c0000000-0000-0000-0000-000000000035")]
        OPERATING_CHARGE_HARVEST,
        /// <summary>
        /// OPERATION and Operation likewise differ only by case and carry different ids.
        /// </summary>
        [EnumValueDescription("OPERATION", "c0000000-0000-0000-0000-000000000036")]
        OPERATION,
        [EnumValueDescription("Operation", "c0000000-0000-0000-0000-000000000037")]
        Operation,
        /// <summary>
        /// OtherCost and OtherCosts, like Supplies and Supply further down, are singular and plural
        /// forms kept as distinct members with distinct ids.
        /// </summary>
        [EnumValueDescription("OtherCost", "c0000000-0000-0000-0000-000000000038")]
        OtherCost,
        [EnumValueDescription("OtherCosts", "c0000000-0000-0000-0000-000000000039")]
        OtherCosts,
        [EnumValueDescription("OtherSuppliesCost", "c0000000-0000-0000-0000-000000000040")]
        OtherSuppliesCost,
        [EnumValueDescription("OtherSupply", "c0000000-0000-0000-0000-000000000041")]
        OtherSupply,
        [EnumValueDescription("Phyto", "c0000000-0000-0000-0000-000000000042")]
        Phyto,
        [EnumValueDescription("PlantProductionUsedOnFarm", "c0000000-0000-0000-0000-000000000043")]
        PlantProductionUsedOnFarm,
        [EnumValueDescription("PlantSeed", "c0000000-0000-0000-0000-000000000044")]
        PlantSeed,
        [EnumValueDescription("Plastic", "c0000000-0000-0000-0000-000000000045")]
        Plastic,
        [EnumValueDescription("ProductProtection", "c0000000-0000-0000-0000-000000000046")]
        ProductProtection,
        [EnumValueDescription("SeedPlant", "c0000000-0000-0000-0000-000000000047")]
        SeedPlant,
        [EnumValueDescription("SeedPlantCost", "c0000000-0000-0000-0000-000000000048")]
        SeedPlantCost,
        [EnumValueDescription("Subsidies", "c0000000-0000-0000-0000-000000000049")]
        Subsidies,
        [EnumValueDescription("Supplies", "c0000000-0000-0000-0000-000000000050")]
        Supplies,
        [EnumValueDescription("Supply", "c0000000-0000-0000-0000-000000000051")]
        Supply,
        [EnumValueDescription("SupportMargin", "c0000000-0000-0000-0000-000000000052")]
        SupportMargin,
        [EnumValueDescription("SurfaceRB", "c0000000-0000-0000-0000-000000000053")]
        SurfaceRB,
        [EnumValueDescription("TotalCost", "c0000000-0000-0000-0000-000000000054")]
        TotalCost,
        [EnumValueDescription("TotalCostWithoutLabour", "c0000000-0000-0000-0000-000000000055")]
        TotalCostWithoutLabour,
        /// <summary>
        /// Each TotalCurrent member and its Total counterpart, such as TotalCurrentFertilizer and
        /// TotalFertilizer, are separate items with separate ids and separate numbers.
        /// </summary>
        [EnumValueDescription("TotalCurrentFarmLabor", "c0000000-0000-0000-0000-000000000056")]
        TotalCurrentFarmLabor,
        [EnumValueDescription("TotalCurrentFertilizer", "c0000000-0000-0000-0000-000000000057")]
        TotalCurrentFertilizer,
        [EnumValueDescription("TotalCurrentFuelLubricant", "c0000000-0000-0000-0000-000000000058")]
        TotalCurrentFuelLubricant,
        [EnumValueDescription("TotalCurrentOperation", "c0000000-0000-0000-0000-000000000059")]
        TotalCurrentOperation,
        [EnumValueDescription("TotalCurrentOtherCost", "c0000000-0000-0000-0000-000000000060")]
        TotalCurrentOtherCost,
        [EnumValueDescription("TotalCurrentOtherSupply", "c0000000-0000-0000-0000-000000000061")]
        TotalCurrentOtherSupply,
        [EnumValueDescription("TotalCurrentPhyto", "c0000000-0000-0000-0000-000000000062")]
        TotalCurrentPhyto,
        [EnumValueDescription("TotalCurrentSeedPlant", "c0000000-0000-0000-0000-000000000063")]
        TotalCurrentSeedPlant,
        [EnumValueDescription("TotalCurrentSeedPlantAmortization", "c0000000-0000-0000-0000-000000000064")]
        TotalCurrentSeedPlantAmortization,
        [EnumValueDescription("TotalEquipment", "c0000000-0000-0000-0000-000000000065")]
        TotalEquipment,
        [EnumValueDescription("TotalFarmLabor", "c0000000-0000-0000-0000-000000000066")]
        TotalFarmLabor,
        [EnumValueDescription("TotalFertilizer", "c0000000-0000-0000-0000-000000000067")]
        TotalFertilizer,
        [EnumValueDescription("TotalFuelLubricant", "c0000000-0000-0000-0000-000000000068")]
        TotalFuelLubricant,
        [EnumValueDescription("TotalMargin", "c0000000-0000-0000-0000-000000000069")]
        TotalMargin,
        [EnumValueDescription("TotalOperation", "c0000000-0000-0000-0000-000000000070")]
        TotalOperation,
        [EnumValueDescription("TotalOtherCost", "c0000000-0000-0000-0000-000000000071")]
        TotalOtherCost,
        [EnumValueDescription("TotalOtherSupply", "c0000000-0000-0000-0000-000000000072")]
        TotalOtherSupply,
        [EnumValueDescription("TotalPhyto", "c0000000-0000-0000-0000-000000000073")]
        TotalPhyto,
        [EnumValueDescription("TotalProceed", "c0000000-0000-0000-0000-000000000074")]
        TotalProceed,
        [EnumValueDescription("TotalProceedWithoutSubsidies", "c0000000-0000-0000-0000-000000000075")]
        TotalProceedWithoutSubsidies,
        [EnumValueDescription("TotalSeedPlant", "c0000000-0000-0000-0000-000000000076")]
        TotalSeedPlant,
        [EnumValueDescription("TotalService", "c0000000-0000-0000-0000-000000000077")]
        TotalService,
        [EnumValueDescription("WorkCost", "c0000000-0000-0000-0000-000000000078")]
        WorkCost,
        /// <summary>
        /// WorkHours is the last member, value 78. Appending a member after it leaves every
        /// existing number unchanged. Inserting one in name order instead raises the number of
        /// every later member by one, though their Guids stay the same, so a number saved before
        /// the change would then name a different member.
        /// </summary>
        [EnumValueDescription("WorkHours", "c0000000-0000-0000-0000-000000000079")]
        WorkHours
    }
}
