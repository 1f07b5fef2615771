/*
 * Gives each leaf economic item a fixed Guid through EnumValueDescription, whose first argument
 * repeats the member name. No member has an explicit value, so AdministrativeHours is 0 and each
 * later member is one more than the one before it. The members keep ordinal, case-sensitive name
 * order. All the ids start with e, which keeps them apart from the c-prefixed ids of
 * CalculatedEconomicKind, and their last group counts up by one per member in declaration order.
 */
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Economic
{
    /// <summary>
    /// The leaf items of the economic margin hierarchy (EconomicItemHierarchy). Each item's id is the data value of its
    /// member (a PV.EconomicItem row). Those rows are not in the first commit, so the Guids here are chosen (fixed, one
    /// per member).
    /// </summary>
    public enum MainEconomicItemKind
    {
        /// <summary>
        /// Being first, AdministrativeHours is 0 and therefore default(MainEconomicItemKind): a
        /// field of this type that is never assigned reads as AdministrativeHours, not as None or
        /// NullEconomicItem.
        /// </summary>
        [EnumValueDescription("AdministrativeHours", "e0000000-0000-0000-0000-000000000001")]
        AdministrativeHours,
        [EnumValueDescription("AmortizationVariable", "e0000000-0000-0000-0000-000000000002")]
        AmortizationVariable,
        [EnumValueDescription("AssociateHours", "e0000000-0000-0000-0000-000000000003")]
        AssociateHours,
        [EnumValueDescription("BalingHours", "e0000000-0000-0000-0000-000000000004")]
        BalingHours,
        [EnumValueDescription("BasicPremium", "e0000000-0000-0000-0000-000000000005")]
        BasicPremium,
        [EnumValueDescription("ByProducts", "e0000000-0000-0000-0000-000000000006")]
        ByProducts,
        [EnumValueDescription("CropProtection", "e0000000-0000-0000-0000-000000000007")]
        CropProtection,
        [EnumValueDescription("DryingCost", "e0000000-0000-0000-0000-000000000008")]
        DryingCost,
        /// <summary>
        /// EQUIPMENT_DEPRECIATION_GROUP sits before ElectricityCost because uppercase Q sorts
        /// before lowercase l in ordinal order; keep that ordering in mind when placing a new
        /// member, since its place sets its number and the numbers of all members after it.
        /// </summary>
        [EnumValueDescription("EQUIPMENT_DEPRECIATION_GROUP", "e0000000-0000-0000-0000-000000000009")]
        EQUIPMENT_DEPRECIATION_GROUP,
        [EnumValueDescription("ElectricityCost", "e0000000-0000-0000-0000-000000000010")]
        ElectricityCost,
        [EnumValueDescription("EmployeeSalaries", "e0000000-0000-0000-0000-000000000011")]
        EmployeeSalaries,
        [EnumValueDescription("FamilyHelpHours", "e0000000-0000-0000-0000-000000000012")]
        FamilyHelpHours,
        [EnumValueDescription("FamilyWork", "e0000000-0000-0000-0000-000000000013")]
        FamilyWork,
        [EnumValueDescription("FarmEquipmentDetails", "e0000000-0000-0000-0000-000000000014")]
        FarmEquipmentDetails,
        [EnumValueDescription("FarmExpenseDetails", "e0000000-0000-0000-0000-000000000015")]
        FarmExpenseDetails,
        [EnumValueDescription("FarmInsuranceCost", "e0000000-0000-0000-0000-000000000016")]
        FarmInsuranceCost,
        [EnumValueDescription("FertilizationHours", "e0000000-0000-0000-0000-000000000017")]
        FertilizationHours,
        /// <summary>
        /// Fertilizers here and Fertilizer in CalculatedEconomicKind are members of different enums
        /// with different ids.
        /// </summary>
        [EnumValueDescription("Fertilizers", "e0000000-0000-0000-0000-000000000018")]
        Fertilizers,
        [EnumValueDescription("FuelCost", "e0000000-0000-0000-0000-000000000019")]
        FuelCost,
        [EnumValueDescription("FungicideCost", "e0000000-0000-0000-0000-000000000020")]
        FungicideCost,
        [EnumValueDescription("GreeningPayment", "e0000000-0000-0000-0000-000000000021")]
        GreeningPayment,
        [EnumValueDescription("GrossHarvest", "e0000000-0000-0000-0000-000000000022")]
        GrossHarvest,
        /// <summary>
        /// HarvestedHours and HarvestingHours are two distinct members with distinct ids; only the
        /// word ending tells them apart.
        /// </summary>
        [EnumValueDescription("HarvestedHours", "e0000000-0000-0000-0000-000000000023")]
        HarvestedHours,
        [EnumValueDescription("HarvestingGroundworksCost", "e0000000-0000-0000-0000-000000000024")]
        HarvestingGroundworksCost,
        [EnumValueDescription("HarvestingHours", "e0000000-0000-0000-0000-000000000025")]
        HarvestingHours,
        [EnumValueDescription("HeatingCost", "e0000000-0000-0000-0000-000000000026")]
        HeatingCost,
        [EnumValueDescription("HerbicideCost", "e0000000-0000-0000-0000-000000000027")]
        HerbicideCost,
        [EnumValueDescription("InsecticideCost", "e0000000-0000-0000-0000-000000000028")]
        InsecticideCost,
        [EnumValueDescription("Interests", "e0000000-0000-0000-0000-000000000029")]
        Interests,
        [EnumValueDescription("IrrigationHours", "e0000000-0000-0000-0000-000000000030")]
        IrrigationHours,
        [EnumValueDescription("MachineryCharge", "e0000000-0000-0000-0000-000000000031")]
        MachineryCharge,
        [EnumValueDescription("MaintenanceHours", "e0000000-0000-0000-0000-000000000032")]
        MaintenanceHours,
        [EnumValueDescription("ManagerHours", "e0000000-0000-0000-0000-000000000033")]
        ManagerHours,
        [EnumValueDescription("MowingHours", "e0000000-0000-0000-0000-000000000034")]
        MowingHours,
        /// <summary>
        /// By position None is 34 and NullEconomicItem is 35. Both are ordinary members with their
        /// own Guids, and neither is the enum's default value.
        /// </summary>
        [EnumValueDescription("None", "e0000000-0000-0000-0000-000000000035")]
        None,
        [EnumValueDescription("NullEconomicItem", "e0000000-0000-0000-0000-000000000036")]
        NullEconomicItem,
        [EnumValueDescription("OtherInputs", "e0000000-0000-0000-0000-000000000037")]
        OtherInputs,
        [EnumValueDescription("OtherWorkHours", "e0000000-0000-0000-0000-000000000038")]
        OtherWorkHours,
        [EnumValueDescription("PackagingCost", "e0000000-0000-0000-0000-000000000039")]
        PackagingCost,
        [EnumValueDescription("PremiumDurum", "e0000000-0000-0000-0000-000000000040")]
        PremiumDurum,
        [EnumValueDescription("PremiumProteinPulses", "e0000000-0000-0000-0000-000000000041")]
        PremiumProteinPulses,
        [EnumValueDescription("PruningHours", "e0000000-0000-0000-0000-000000000042")]
        PruningHours,
        /// <summary>
        /// PurchasedBilledServices and PurchasedByServices are separate items despite the similar
        /// names.
        /// </summary>
        [EnumValueDescription("PurchasedBilledServices", "e0000000-0000-0000-0000-000000000043")]
        PurchasedBilledServices,
        [EnumValueDescription("PurchasedByServices", "e0000000-0000-0000-0000-000000000044")]
        PurchasedByServices,
        [EnumValueDescription("Redundancies", "e0000000-0000-0000-0000-000000000045")]
        Redundancies,
        [EnumValueDescription("RunningCost", "e0000000-0000-0000-0000-000000000046")]
        RunningCost,
        [EnumValueDescription("SaleOfServices", "e0000000-0000-0000-0000-000000000047")]
        SaleOfServices,
        [EnumValueDescription("Seeds", "e0000000-0000-0000-0000-000000000048")]
        Seeds,
        [EnumValueDescription("SocialCharges", "e0000000-0000-0000-0000-000000000049")]
        SocialCharges,
        [EnumValueDescription("SoilPreparationHours", "e0000000-0000-0000-0000-000000000050")]
        SoilPreparationHours,
        [EnumValueDescription("SowingHours", "e0000000-0000-0000-0000-000000000051")]
        SowingHours,
        [EnumValueDescription("SpouseHours", "e0000000-0000-0000-0000-000000000052")]
        SpouseHours,
        [EnumValueDescription("StorageCost", "e0000000-0000-0000-0000-000000000053")]
        StorageCost,
        [EnumValueDescription("StorageHours", "e0000000-0000-0000-0000-000000000054")]
        StorageHours,
        [EnumValueDescription("SupportEquipmentDetails", "e0000000-0000-0000-0000-000000000055")]
        SupportEquipmentDetails,
        [EnumValueDescription("SupportExpenseDetails", "e0000000-0000-0000-0000-000000000056")]
        SupportExpenseDetails,
        [EnumValueDescription("TransportCost", "e0000000-0000-0000-0000-000000000057")]
        TransportCost,
        [EnumValueDescription("TransportHours", "e0000000-0000-0000-0000-000000000058")]
        TransportHours,
        [EnumValueDescription("TreatmentHours", "e0000000-0000-0000-0000-000000000059")]
        TreatmentHours,
        [EnumValueDescription("UseOfEquipment", "e0000000-0000-0000-0000-000000000060")]
        UseOfEquipment,
        [EnumValueDescription("VariableSpareParts", "e0000000-0000-0000-0000-000000000061")]
        VariableSpareParts,
        [EnumValueDescription("WaterCost", "e0000000-0000-0000-0000-000000000062")]
        WaterCost,
        [EnumValueDescription("WorkSubcontracting", "e0000000-0000-0000-0000-000000000063")]
        WorkSubcontracting,
        /// <summary>
        /// WorksCharge is the last member, value 63. Adding a member after it keeps every existing
        /// number. Inserting one elsewhere raises every later member's number by one while its Guid
        /// stays the same, so a number saved before the change would then name a different member.
        /// </summary>
        [EnumValueDescription("WorksCharge", "e0000000-0000-0000-0000-000000000064")]
        WorksCharge
    }
}
