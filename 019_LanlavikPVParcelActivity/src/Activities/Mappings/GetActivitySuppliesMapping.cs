/*
 * Tells Mapster how to turn supply activity entities and their per-field detail rows into the V2
 * read DTOs. The pair SupplyActivityBase to SupplyGetDTOV2 holds the shared supply and unit
 * members. Each concrete activity mapping pulls those members in through Inherits and adds its
 * own. The same pattern applies to details: WorkedFieldSupplyDetail to WorkedFieldDetailGetDTOV2
 * is the base that each detail subtype builds on. When an activity's WorkedFieldDetails is mapped
 * into ListWorkedFieldDetail, Mapster applies the detail pairs registered here.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Mapster;

namespace Lanlavik.PV.ParcelActivity.Activities.Mappings;

/// <summary>
/// Implements Mapster's IRegister, so all of these rules can be applied to a TypeAdapterConfig in
/// one call to Register.
/// </summary>
internal sealed class GetActivitySuppliesMapping : IRegister
{
    /// <summary>
    /// Registers every pair on the given config. Each Inherits call names a pair that is also set
    /// up in this method.
    /// </summary>
    public void Register(TypeAdapterConfig config)
    {
        // Mapping de la classe de base
        config.NewConfig<SupplyActivityBase, SupplyGetDTOV2>()
              .Map(
                  dest => dest.SupplyId,
                  src => src.Id)
              .Map(
                  dest => dest.SupplyName,
                  src => src.Name)
              .Map(
                  dest => dest.SupplyCategory,
                  src => src.SupplyCategory)
              .Map(
                  dest => dest.SupplyFamilyName,
                  src => src.FamilyName)
              .Map(
                  dest => dest.SupplyUnitKind,
                  src => (int)src.Unit.UnitKind)
              .Map(
                  dest => dest.SupplyUnitConversion,
                  src => src.Unit.Conversion)
              .Map(
                  dest => dest.SupplyUnitSymbol,
                  src => src.Unit.Symbol);

        // A null Dose becomes 0 rather than null, so a detail with no dose reads 0 and one with
        // 2.5 reads 2.5. FieldId and Quantity are copied as they are.
        config.NewConfig<WorkedFieldSupplyDetail, WorkedFieldDetailGetDTOV2>()
              .Map(
                  dest => dest.Dose,
                  src => src.Dose ?? 0)
              .Map(
                  dest => dest.FieldId,
                  src => src.FieldId)
              .Map(
                  dest => dest.Quantity,
                  src => src.Quantity);

        // Mapping pour OtherSupplyActivityGetDTOV2
        config.NewConfig<OtherSupplyActivity, OtherSupplyActivityGetDTOV2>()
              .Inherits<SupplyActivityBase, SupplyGetDTOV2>()
              .Map(
                  dest => dest.ReferentialSupplyId,
                  src => src.ReferentialId)
              .Map(
                  dest => dest.ReferentialSupplyName,
                  src => src.ReferentialName)
              .Map(
                  dest => dest.ListWorkedFieldDetail,
                  src => src.WorkedFieldDetails)
              .AddDestinationTransform(DestinationTransform.EmptyCollectionIfNull);

        // Adds no members of its own. Other-supply detail rows map only through the inherited base
        // detail rules to the plain detail DTO.
        config.NewConfig<WorkedFieldOtherSupplyDetail, WorkedFieldDetailGetDTOV2>()
              .Inherits<WorkedFieldSupplyDetail, WorkedFieldDetailGetDTOV2>();

        // Mapping pour PppActivityGetDTOV2
        config.NewConfig<PhytoActivity, PppActivityGetDTOV2>()
              .Inherits<SupplyActivityBase, SupplyGetDTOV2>()
              .Map(
                  dest => dest.SupplyCode,
                  src => src.SupplyCode)
              .Map(
                  dest => dest.SingleIdCode,
                  src => src.SingleIdCode)
              .Map(
                  dest => dest.TargetCode,
                  src => src.Target.EDICode)
              .Map(
                  dest => dest.TargetName,
                  src => src.Target.Name)
              .Map(
                  dest => dest.TreatmentKindId,
                  src => src.TreatmentKind.Id,
                  srcCond => srcCond.TreatmentKind != null && srcCond.TreatmentKind.Id != Guid.Empty)
              .Map(
                  dest => dest.TreatmentKindName,
                  src => src.TreatmentKind.Name)
              .Map(
                  dest => dest.TreatmentKindCode,
                  src => src.TreatmentKind.Code)
              .Map(
                  dest => dest.ReferentialSupplyId,
                  src => src.ReferentialId)
              .Map(
                  dest => dest.ReferentialSupplyName,
                  src => src.ReferentialName)
              .Map(
                  dest => dest.ListWorkedFieldDetail,
                  src => src.WorkedFieldDetails)
              .AddDestinationTransform(DestinationTransform.EmptyCollectionIfNull);

        // Phyto detail rows go to their own DTO type. They keep the dose, field and quantity rules
        // from the base detail pair and add the three IFT members.
        config.NewConfig<WorkedFieldPhytoDetail, WorkedFieldPhytoDetailGetDTOV2>()
              .Inherits<WorkedFieldSupplyDetail, WorkedFieldDetailGetDTOV2>()
              .Map(
                  dest => dest.IftValue,
                  src => src.IFTValue)
              .Map(
                  dest => dest.IftStatusId,
                  src => src.IFTStatusId)
              .Map(
                  dest => dest.IftSegment,
                  src => src.IFTSegment);

        // Mapping pour SeedPlantActivityGetDTOV2
        config.NewConfig<SeedPlantActivity, SeedPlantActivityGetDTOV2>()
              .Inherits<SupplyActivityBase, SupplyGetDTOV2>()
              .Map(
                  dest => dest.SupplyCode,
                  src => src.SupplyCode)
              .Map(
                  dest => dest.BatchNumbers,
                  src => src.BatchNumberCodes)
              .Map(
                  dest => dest.Pmg,
                  src => src.Pmg)
              .Map(
                  dest => dest.VarietyReferentialId,
                  src => src.ReferentialId)
              .Map(
                  dest => dest.VarietyReferentialName,
                  src => src.ReferentialName)
              .Map(
                  dest => dest.VarietyId,
                  src => src.VarietyId)
              .Map(
                  dest => dest.ListWorkedFieldDetail,
                  src => src.WorkedFieldDetails)
              .AddDestinationTransform(DestinationTransform.EmptyCollectionIfNull);

        // Seed and plant detail rows have no extra members. They map only through the inherited
        // base detail rules.
        config.NewConfig<WorkedFieldSeedPlantDetail, WorkedFieldDetailGetDTOV2>()
              .Inherits<WorkedFieldSupplyDetail, WorkedFieldDetailGetDTOV2>();

        // Mapping pour FertiActivityGetDTOV2
        config.NewConfig<FertiActivity, FertiActivityGetDTOV2>()
              .Inherits<SupplyActivityBase, SupplyGetDTOV2>()
              .Map(
                  dest => dest.ReferentialSupplyId,
                  src => src.ReferentialId)
              .Map(
                  dest => dest.ReferentialSupplyName,
                  src => src.ReferentialName)
              .Map(
                  dest => dest.ListWorkedFieldDetail,
                  src => src.WorkedFieldDetails)
              .AddDestinationTransform(DestinationTransform.EmptyCollectionIfNull);

        // Fertilizer detail rows get the nutrient amounts and the coefficient members. Each source
        // name is paired by hand because many destination names differ from their source. For
        // example, AutumnAppCoeffUse becomes RawNMineralEquivalenceRatio and
        // IntakeDoseBeforeWinterN becomes RawNAutumnal.
        config.NewConfig<WorkedFieldFertilizerDetail, WorkedFieldFertiDetailGetDTOV2>()
              .Inherits<WorkedFieldSupplyDetail, WorkedFieldDetailGetDTOV2>()
              .Map(
                  dest => dest.N,
                  src => src.N)
              .Map(
                  dest => dest.P2o5,
                  src => src.P2O5)
              .Map(
                  dest => dest.K2o,
                  src => src.K2O)
              .Map(
                  dest => dest.Cao,
                  src => src.CAO)
              .Map(
                  dest => dest.Mgo,
                  src => src.MGO)
              .Map(
                  dest => dest.So3,
                  src => src.SO3)
              .Map(
                  dest => dest.NMineralEquivalenceRatio,
                  src => src.FertilizerEquivalenceCoeffN)
              .Map(
                  dest => dest.RawNMineralEquivalenceRatio,
                  src => src.AutumnAppCoeffUse)
              .Map(
                  dest => dest.P2o5MineralEquivalenceRatio,
                  src => src.FertilizerEquivalenceCoeffP)
              .Map(
                  dest => dest.K2oMineralEquivalenceRatio,
                  src => src.FertilizerEquivalenceCoeffK)
              .Map(
                  dest => dest.MgoMineralEquivalenceRatio,
                  src => src.FertilizerEquivalenceCoeffMG)
              .Map(
                  dest => dest.RawNAutumnal,
                  src => src.IntakeDoseBeforeWinterN);
    }
}
