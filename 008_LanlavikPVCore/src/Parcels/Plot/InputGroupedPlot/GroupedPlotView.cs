/*
 * Presents a GroupedPlot entity as an editable view, with one typed property per entity field,
 * each read and written through a static descriptor that names that field. The PAC, PER, Mileos
 * and yield history parts are exposed as child views, and the specifications as a list view, all
 * with getters only. Four RightType values are computed on every read from a
 * GroupedPlotViewDataProvider. That provider is built each time from the module's islet and
 * location providers together with this view. The reset methods clear a PAC flag inside an edit of
 * the PAC view.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputSpecification;
using Lanlavik.PV.Core.Parcels.Plot.Shared;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot.InputGroupedPlot
{
    /// <summary>
    /// The view of a grouped plot entry: the values entered once for the plots of a selection (InputGroupedPlotModule),
    /// with the PAC, PER, Mileos, yield history and specification parts, and the rights the PAC part reads from its
    /// parent view as it does from a plot's.
    /// </summary>
    public class GroupedPlotView : EntityViewBase<GroupedPlot>
    {
        /// <summary>
        /// A static instance descriptor for this view over GroupedPlot. Unlike the descriptors
        /// below, it takes no field name and backs no property in this class.
        /// </summary>
        public static readonly EntityInstanceProperty<GroupedPlot, GroupedPlotView> GroupedPlotViewInstance = new EntityInstanceProperty<GroupedPlot, GroupedPlotView>();

        /// <summary>
        /// Each value descriptor names its field by a string that equals the property declared
        /// right after it. When renaming a property, its string and its type argument must change
        /// with it, because the shown code pairs them one to one.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, int?> AdviceModeIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, int?>("AdviceModeId");

        /// <summary>
        /// The getter and setter only forward to GetValue and SetValue with the descriptor. They
        /// add no checks or conversions, so null passes through as an ordinary value.
        /// </summary>
        public int? AdviceModeId
        {
            get { return GetValue(AdviceModeIdProperty); }
            set { SetValue(AdviceModeIdProperty, value); }
        }

        /// <summary>
        /// Declared short?, while most other kind ids here are int? or Guid?. The descriptor's type
        /// argument has to match the property type exactly.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, short?> AgriculturalActivityDetailIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, short?>("AgriculturalActivityDetailId");

        public short? AgriculturalActivityDetailId
        {
            get { return GetValue(AgriculturalActivityDetailIdProperty); }
            set { SetValue(AgriculturalActivityDetailIdProperty, value); }
        }

        /// <summary>
        /// A nullable enum, so the group can hold no attachment kind at all.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, AttachmentKind?> AttachmentKindProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, AttachmentKind?>("AttachmentKind");

        public AttachmentKind? AttachmentKind
        {
            get { return GetValue(AttachmentKindProperty); }
            set { SetValue(AttachmentKindProperty, value); }
        }

        /// <summary>
        /// Free text, stored as given; nothing here trims or validates it.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, string> BlockNumberProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, string>("BlockNumber");

        public string BlockNumber
        {
            get { return GetValue(BlockNumberProperty); }
            set { SetValue(BlockNumberProperty, value); }
        }

        /// <summary>
        /// One of six DateTime? fields: blooming, crop cycle start, destruction, harvesting,
        /// remains analysis and sowing. This class enforces no order between them.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, DateTime?> BloomingDateProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, DateTime?>("BloomingDate");

        public DateTime? BloomingDate
        {
            get { return GetValue(BloomingDateProperty); }
            set { SetValue(BloomingDateProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, string> CommentProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, string>("Comment");

        public string Comment
        {
            get { return GetValue(CommentProperty); }
            set { SetValue(CommentProperty, value); }
        }

        /// <summary>
        /// A nullable decimal with no range check here, so negative or zero values pass through
        /// unchanged.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, decimal?> CorrectedRemainsProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, decimal?>("CorrectedRemains");

        public decimal? CorrectedRemains
        {
            get { return GetValue(CorrectedRemainsProperty); }
            set { SetValue(CorrectedRemainsProperty, value); }
        }

        /// <summary>
        /// A whole list of ids is held as a single value, and the setter replaces the list as one
        /// unit.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, List<short>> CoverKindIdsProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, List<short>>("CoverKindIds");

        public List<short> CoverKindIds
        {
            get { return GetValue(CoverKindIdsProperty); }
            set { SetValue(CoverKindIdsProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, DateTime?> CropCycleStartDateProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, DateTime?>("CropCycleStartDate");

        public DateTime? CropCycleStartDate
        {
            get { return GetValue(CropCycleStartDateProperty); }
            set { SetValue(CropCycleStartDateProperty, value); }
        }

        /// <summary>
        /// Crop, next crop and ferti crop are three separate Guid? ids, and nothing in this class
        /// links them.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?> CropIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?>("CropId");

        public Guid? CropId
        {
            get { return GetValue(CropIdProperty); }
            set { SetValue(CropIdProperty, value); }
        }

        /// <summary>
        /// Not nullable, unlike most fields here, so it always holds some member of the enum.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, CuadernoCropKind> CuadernoCropKindProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, CuadernoCropKind>("CuadernoCropKind");

        public CuadernoCropKind CuadernoCropKind
        {
            get { return GetValue(CuadernoCropKindProperty); }
            set { SetValue(CuadernoCropKindProperty, value); }
        }

        /// <summary>
        /// Like the other int? ids here, it is stored without lookup or validation in this class.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, int?> DestinationIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, int?>("DestinationId");

        public int? DestinationId
        {
            get { return GetValue(DestinationIdProperty); }
            set { SetValue(DestinationIdProperty, value); }
        }

        /// <summary>
        /// The destruction date and the destruction mode at the next descriptor are independent
        /// values; setting one does not touch the other.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, DateTime?> DestructionDateProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, DateTime?>("DestructionDate");

        public DateTime? DestructionDate
        {
            get { return GetValue(DestructionDateProperty); }
            set { SetValue(DestructionDateProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, int?> DestructionModeIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, int?>("DestructionModeId");

        public int? DestructionModeId
        {
            get { return GetValue(DestructionModeIdProperty); }
            set { SetValue(DestructionModeIdProperty, value); }
        }

        /// <summary>
        /// Holds a nullable FarmingPractice enum value, even though its name ends in Id.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, FarmingPractice?> FarmingPracticeIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, FarmingPractice?>("FarmingPracticeId");

        public FarmingPractice? FarmingPracticeId
        {
            get { return GetValue(FarmingPracticeIdProperty); }
            set { SetValue(FarmingPracticeIdProperty, value); }
        }

        /// <summary>
        /// Kept apart from CropId; no code here copies one into the other.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?> FertiCropIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?>("FertiCropId");

        public Guid? FertiCropId
        {
            get { return GetValue(FertiCropIdProperty); }
            set { SetValue(FertiCropIdProperty, value); }
        }

        /// <summary>
        /// The fertilizer and phyto diary comments are separate strings from Comment, each with its
        /// own descriptor.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, string> FertilizerDiaryCommentProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, string>("FertilizerDiaryComment");

        public string FertilizerDiaryComment
        {
            get { return GetValue(FertilizerDiaryCommentProperty); }
            set { SetValue(FertilizerDiaryCommentProperty, value); }
        }

        /// <summary>
        /// Stored as entered; it is not compared with the sowing or blooming dates.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, DateTime?> HarvestingDateProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, DateTime?>("HarvestingDate");

        public DateTime? HarvestingDate
        {
            get { return GetValue(HarvestingDateProperty); }
            set { SetValue(HarvestingDateProperty, value); }
        }

        /// <summary>
        /// Free text with no format check in this class.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, string> HoldingReferenceProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, string>("HoldingReference");

        public string HoldingReference
        {
            get { return GetValue(HoldingReferenceProperty); }
            set { SetValue(HoldingReferenceProperty, value); }
        }

        /// <summary>
        /// A nullable id; null leaves the group without an image reference.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?> ImageIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?>("ImageId");

        public Guid? ImageId
        {
            get { return GetValue(ImageIdProperty); }
            set { SetValue(ImageIdProperty, value); }
        }

        /// <summary>
        /// The irrigation kind and the irrigation water analysis are separate values; NIrrigation
        /// further down is also independent of both.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, int?> IrrigationKindIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, int?>("IrrigationKindId");

        public int? IrrigationKindId
        {
            get { return GetValue(IrrigationKindIdProperty); }
            set { SetValue(IrrigationKindIdProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?> IrrigationWaterAnalysisIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?>("IrrigationWaterAnalysisId");

        public Guid? IrrigationWaterAnalysisId
        {
            get { return GetValue(IrrigationWaterAnalysisIdProperty); }
            set { SetValue(IrrigationWaterAnalysisIdProperty, value); }
        }

        /// <summary>
        /// A short? rather than a bool?; this class does not interpret its values.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, short?> IsCropPerenialProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, short?>("IsCropPerenial");

        public short? IsCropPerenial
        {
            get { return GetValue(IsCropPerenialProperty); }
            set { SetValue(IsCropPerenialProperty, value); }
        }

        /// <summary>
        /// These bool? flags have three states: true, false and not entered. IsSpecificationDeleted
        /// is the only plain bool field here.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, bool?> IsDrainedProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, bool?>("IsDrained");

        public bool? IsDrained
        {
            get { return GetValue(IsDrainedProperty); }
            set { SetValue(IsDrainedProperty, value); }
        }

        /// <summary>
        /// Another three-state flag, stored without relation to the residue fields.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, bool?> IsExportedGrapeStalksProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, bool?>("IsExportedGrapeStalks");

        public bool? IsExportedGrapeStalks
        {
            get { return GetValue(IsExportedGrapeStalksProperty); }
            set { SetValue(IsExportedGrapeStalksProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, bool?> IsGrazedByDairyCowsProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, bool?>("IsGrazedByDairyCows");

        public bool? IsGrazedByDairyCows
        {
            get { return GetValue(IsGrazedByDairyCowsProperty); }
            set { SetValue(IsGrazedByDairyCowsProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, bool?> IsPlowingProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, bool?>("IsPlowing");

        public bool? IsPlowing
        {
            get { return GetValue(IsPlowingProperty); }
            set { SetValue(IsPlowingProperty, value); }
        }

        /// <summary>
        /// Three-state flag, independent of SpecificAreaKindId.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, bool?> IsSensitiveAreaProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, bool?>("IsSensitiveArea");

        public bool? IsSensitiveArea
        {
            get { return GetValue(IsSensitiveAreaProperty); }
            set { SetValue(IsSensitiveAreaProperty, value); }
        }

        /// <summary>
        /// A plain bool, so it always reads true or false and has no unset state.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, bool> IsSpecificationDeletedProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, bool>("IsSpecificationDeleted");

        public bool IsSpecificationDeleted
        {
            get { return GetValue(IsSpecificationDeletedProperty); }
            set { SetValue(IsSpecificationDeletedProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, bool?> IsWaterPointIncludedProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, bool?>("IsWaterPointIncluded");

        public bool? IsWaterPointIncluded
        {
            get { return GetValue(IsWaterPointIncludedProperty); }
            set { SetValue(IsWaterPointIncludedProperty, value); }
        }

        /// <summary>
        /// IsletDomTomRightType does not read this field directly. It takes the islets from the
        /// data provider, which is handed this view.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?> IsletIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?>("IsletId");

        public Guid? IsletId
        {
            get { return GetValue(IsletIdProperty); }
            set { SetValue(IsletIdProperty, value); }
        }

        /// <summary>
        /// The leaf, soil and irrigation water analyses are referenced by separate Guid? ids.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?> LeafAnalysisIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?>("LeafAnalysisId");

        public Guid? LeafAnalysisId
        {
            get { return GetValue(LeafAnalysisIdProperty); }
            set { SetValue(LeafAnalysisIdProperty, value); }
        }

        /// <summary>
        /// The N-prefixed decimal? values are stored one by one as entered. No total or balance of
        /// them is computed here.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, decimal?> NCropNeedProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, decimal?>("NCropNeed");

        public decimal? NCropNeed
        {
            get { return GetValue(NCropNeedProperty); }
            set { SetValue(NCropNeedProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, decimal?> NFarmLaborMineralisationProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, decimal?>("NFarmLaborMineralisation");

        public decimal? NFarmLaborMineralisation
        {
            get { return GetValue(NFarmLaborMineralisationProperty); }
            set { SetValue(NFarmLaborMineralisationProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, decimal?> NGreenFertilizerProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, decimal?>("NGreenFertilizer");

        public decimal? NGreenFertilizer
        {
            get { return GetValue(NGreenFertilizerProperty); }
            set { SetValue(NGreenFertilizerProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, decimal?> NIrrigationProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, decimal?>("NIrrigation");

        public decimal? NIrrigation
        {
            get { return GetValue(NIrrigationProperty); }
            set { SetValue(NIrrigationProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?> NextCropIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?>("NextCropId");

        public Guid? NextCropId
        {
            get { return GetValue(NextCropIdProperty); }
            set { SetValue(NextCropIdProperty, value); }
        }

        /// <summary>
        /// OADPhytoKindIds below is a List&lt;int&gt;, while CoverKindIds is a List&lt;short&gt;.
        /// Their element types differ and must match their descriptors.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?> OADFertilizingIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?>("OADFertilizingId");

        public Guid? OADFertilizingId
        {
            get { return GetValue(OADFertilizingIdProperty); }
            set { SetValue(OADFertilizingIdProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, List<int>> OADPhytoKindIdsProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, List<int>>("OADPhytoKindIds");

        public List<int> OADPhytoKindIds
        {
            get { return GetValue(OADPhytoKindIdsProperty); }
            set { SetValue(OADPhytoKindIdsProperty, value); }
        }

        /// <summary>
        /// The objective and realized yields are separate values. RealizedYield has its own unit
        /// id, and no unit conversion happens in this class.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, decimal?> ObjectiveYieldProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, decimal?>("ObjectiveYield");

        public decimal? ObjectiveYield
        {
            get { return GetValue(ObjectiveYieldProperty); }
            set { SetValue(ObjectiveYieldProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?> OrganicAgricultureConductIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?>("OrganicAgricultureConductId");

        public Guid? OrganicAgricultureConductId
        {
            get { return GetValue(OrganicAgricultureConductIdProperty); }
            set { SetValue(OrganicAgricultureConductIdProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, string> PhytoDiaryCommentProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, string>("PhytoDiaryComment");

        public string PhytoDiaryComment
        {
            get { return GetValue(PhytoDiaryCommentProperty); }
            set { SetValue(PhytoDiaryCommentProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, string> PhytoPreventiveMeasureProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, string>("PhytoPreventiveMeasure");

        public string PhytoPreventiveMeasure
        {
            get { return GetValue(PhytoPreventiveMeasureProperty); }
            set { SetValue(PhytoPreventiveMeasureProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, string> PlannedRotationProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, string>("PlannedRotation");

        public string PlannedRotation
        {
            get { return GetValue(PlannedRotationProperty); }
            set { SetValue(PlannedRotationProperty, value); }
        }

        /// <summary>
        /// A reference descriptor pairing the PlotMileos entity with its PlotMileosView. The
        /// property has only a getter, so the part is changed through the returned view and never
        /// replaced from here.
        /// </summary>
        public static readonly EntityReferenceProperty<GroupedPlot, GroupedPlotView, PlotMileos, PlotMileosView> PlotMileosProperty = new EntityReferenceProperty<GroupedPlot, GroupedPlotView, PlotMileos, PlotMileosView>("PlotMileos");

        public PlotMileosView PlotMileos
        {
            get { return GetValue(PlotMileosProperty); }
        }

        /// <summary>
        /// The reset methods and the DependOn paths on the right-type properties below all go
        /// through this PAC view.
        /// </summary>
        public static readonly EntityReferenceProperty<GroupedPlot, GroupedPlotView, PlotPAC, PlotPACView> PlotPACProperty = new EntityReferenceProperty<GroupedPlot, GroupedPlotView, PlotPAC, PlotPACView>("PlotPAC");

        public PlotPACView PlotPAC
        {
            get { return GetValue(PlotPACProperty); }
        }

        /// <summary>
        /// A getter-only child view, like PlotMileos and PlotPAC.
        /// </summary>
        public static readonly EntityReferenceProperty<GroupedPlot, GroupedPlotView, PlotPER, PlotPERView> PlotPERProperty = new EntityReferenceProperty<GroupedPlot, GroupedPlotView, PlotPER, PlotPERView>("PlotPER");

        public PlotPERView PlotPER
        {
            get { return GetValue(PlotPERProperty); }
        }

        /// <summary>
        /// Free text naming the group; this class does not check it against the plots in the
        /// selection.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, string> PlotsGroupProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, string>("PlotsGroup");

        public string PlotsGroup
        {
            get { return GetValue(PlotsGroupProperty); }
            set { SetValue(PlotsGroupProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, int?> ProductionKindIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, int?>("ProductionKindId");

        public int? ProductionKindId
        {
            get { return GetValue(ProductionKindIdProperty); }
            set { SetValue(ProductionKindIdProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, int?> ProtectionKindIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, int?>("ProtectionKindId");

        public int? ProtectionKindId
        {
            get { return GetValue(ProtectionKindIdProperty); }
            set { SetValue(ProtectionKindIdProperty, value); }
        }

        /// <summary>
        /// Paired with RealizedYieldUnitId, which is nullable, so a yield can be stored with no
        /// unit.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, decimal?> RealizedYieldProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, decimal?>("RealizedYield");

        public decimal? RealizedYield
        {
            get { return GetValue(RealizedYieldProperty); }
            set { SetValue(RealizedYieldProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?> RealizedYieldUnitIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?>("RealizedYieldUnitId");

        public Guid? RealizedYieldUnitId
        {
            get { return GetValue(RealizedYieldUnitIdProperty); }
            set { SetValue(RealizedYieldUnitIdProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, int?> RegrowthIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, int?>("RegrowthId");

        public int? RegrowthId
        {
            get { return GetValue(RegrowthIdProperty); }
            set { SetValue(RegrowthIdProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, DateTime?> RemainsAnalysisDateProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, DateTime?>("RemainsAnalysisDate");

        public DateTime? RemainsAnalysisDate
        {
            get { return GetValue(RemainsAnalysisDateProperty); }
            set { SetValue(RemainsAnalysisDateProperty, value); }
        }

        /// <summary>
        /// Paired with ResidueYieldUnitId, which is not nullable.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, decimal?> ResidueYieldProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, decimal?>("ResidueYield");

        public decimal? ResidueYield
        {
            get { return GetValue(ResidueYieldProperty); }
            set { SetValue(ResidueYieldProperty, value); }
        }

        /// <summary>
        /// A non-nullable Guid, unlike RealizedYieldUnitId, so the type gives it no null state. The
        /// same holds for YieldUnitId.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, Guid> ResidueYieldUnitIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, Guid>("ResidueYieldUnitId");

        public Guid ResidueYieldUnitId
        {
            get { return GetValue(ResidueYieldUnitIdProperty); }
            set { SetValue(ResidueYieldUnitIdProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, int?> ResiduesIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, int?>("ResiduesId");

        public int? ResiduesId
        {
            get { return GetValue(ResiduesIdProperty); }
            set { SetValue(ResiduesIdProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?> SoilAnalysisIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?>("SoilAnalysisId");

        public Guid? SoilAnalysisId
        {
            get { return GetValue(SoilAnalysisIdProperty); }
            set { SetValue(SoilAnalysisIdProperty, value); }
        }

        /// <summary>
        /// Free text, like PlannedRotation and PhytoPreventiveMeasure.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, string> SoilConservationProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, string>("SoilConservation");

        public string SoilConservation
        {
            get { return GetValue(SoilConservationProperty); }
            set { SetValue(SoilConservationProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?> SoilKindIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?>("SoilKindId");

        public Guid? SoilKindId
        {
            get { return GetValue(SoilKindIdProperty); }
            set { SetValue(SoilKindIdProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, DateTime?> SowingDateProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, DateTime?>("SowingDate");

        public DateTime? SowingDate
        {
            get { return GetValue(SowingDateProperty); }
            set { SetValue(SowingDateProperty, value); }
        }

        /// <summary>
        /// An int? id stored without lookup; IsSensitiveArea is a separate flag.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, int?> SpecificAreaKindIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, int?>("SpecificAreaKindId");

        public int? SpecificAreaKindId
        {
            get { return GetValue(SpecificAreaKindIdProperty); }
            set { SetValue(SpecificAreaKindIdProperty, value); }
        }

        /// <summary>
        /// A list descriptor that exposes the specifications as a ListView of PlotSpecificationView
        /// with a getter only. Entries change through the list itself, and IsSpecificationDeleted
        /// is a separate flag on the group.
        /// </summary>
        public static readonly EntityListProperty<GroupedPlot, GroupedPlotView, PlotSpecification, PlotSpecificationView> SpecificationsProperty = new EntityListProperty<GroupedPlot, GroupedPlotView, PlotSpecification, PlotSpecificationView>("Specifications");

        public ListView<PlotSpecificationView> Specifications
        {
            get { return GetValue(SpecificationsProperty); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, bool?> SustainableManagementProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, bool?>("SustainableManagement");

        public bool? SustainableManagement
        {
            get { return GetValue(SustainableManagementProperty); }
            set { SetValue(SustainableManagementProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?> VarietyIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, Guid?>("VarietyId");

        public Guid? VarietyId
        {
            get { return GetValue(VarietyIdProperty); }
            set { SetValue(VarietyIdProperty, value); }
        }

        /// <summary>
        /// The water point spans three fields: IsWaterPointIncluded, this distance and
        /// WaterPointName. This class does not keep them consistent, so a distance can be set while
        /// the flag is false or null.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, decimal?> WaterPointDistanceProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, decimal?>("WaterPointDistance");

        public decimal? WaterPointDistance
        {
            get { return GetValue(WaterPointDistanceProperty); }
            set { SetValue(WaterPointDistanceProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, string> WaterPointNameProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, string>("WaterPointName");

        public string WaterPointName
        {
            get { return GetValue(WaterPointNameProperty); }
            set { SetValue(WaterPointNameProperty, value); }
        }

        /// <summary>
        /// The yield history part, exposed read-only like the other child views.
        /// </summary>
        public static readonly EntityReferenceProperty<GroupedPlot, GroupedPlotView, PlotYieldHistory, PlotYieldHistoryView> YieldHistoryProperty = new EntityReferenceProperty<GroupedPlot, GroupedPlotView, PlotYieldHistory, PlotYieldHistoryView>("YieldHistory");

        public PlotYieldHistoryView YieldHistory
        {
            get { return GetValue(YieldHistoryProperty); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, Guid> YieldUnitIdProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, Guid>("YieldUnitId");

        public Guid YieldUnitId
        {
            get { return GetValue(YieldUnitIdProperty); }
            set { SetValue(YieldUnitIdProperty, value); }
        }

        /// <summary>
        /// The two ZNT reduction values are non-nullable enums, so each always holds some member.
        /// </summary>
        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, ZNTReductionAqua> ZntReductionAquaProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, ZNTReductionAqua>("ZntReductionAqua");

        public ZNTReductionAqua ZntReductionAqua
        {
            get { return GetValue(ZntReductionAquaProperty); }
            set { SetValue(ZntReductionAquaProperty, value); }
        }

        public static readonly EntityValueProperty<GroupedPlot, GroupedPlotView, ZNTReductionResident> ZntReductionResidentProperty = new EntityValueProperty<GroupedPlot, GroupedPlotView, ZNTReductionResident>("ZntReductionResident");

        public ZNTReductionResident ZntReductionResident
        {
            get { return GetValue(ZntReductionResidentProperty); }
            set { SetValue(ZntReductionResidentProperty, value); }
        }

        /// <summary>
        /// Modification when every islet of the selection lies in an overseas department (DOM-TOM), as a plot's own
        /// islet gives it; None otherwise or with no islet.
        /// </summary>
        public RightType IsletDomTomRightType
        {
            // Recomputed on every read; nothing is cached. A change of islets or cities shows up
            // on the next read.
            get
            {
                // CreateDataProvider reads Module, so without a module no provider can be built;
                // the getter answers None instead.
                if (Module == null)
                {
                    return RightType.None;
                }

                // A new provider for this read alone, built from the module's providers and this
                // view.
                IGroupedPlotViewDataProvider dataProvider = CreateDataProvider();
                List<LookupIslet> islets = dataProvider.GetIslets();
                // Without this check, an empty list would skip the loop and fall through to
                // Modification. An empty selection therefore gives None.
                if (islets.Count == 0)
                {
                    return RightType.None;
                }

                // The first islet that fails ends the read. For example, with islets A, B and C
                // where B's city is not DOM-TOM, the result is None after B, and C's city is never
                // fetched.
                foreach (LookupIslet islet in islets)
                {
                    // A city the provider cannot find counts the same as one that is not DOM-TOM.
                    City city = dataProvider.GetCity(islet.CityId);
                    if (city == null || !PlotRule.IsDomTom(city))
                    {
                        return RightType.None;
                    }
                }

                // Reached only when the list is non-empty and every islet's city was found and
                // passed PlotRule.IsDomTom.
                return RightType.Modification;
            }
        }

        /// <summary>
        /// The calculator does all the work from a freshly built provider on every read. The
        /// attribute marks the PAC crop id as the value this right depends on.
        /// </summary>
        [DependOn("PlotPAC.PACCropId")]
        public RightType PPConversionRightType
        {
            get { return PPConversionRightTypeCalculator.CalculateRightTypeForGroupedPlotView(CreateDataProvider()); }
        }

        /// <summary>
        /// Same shape as PPConversionRightType, with the plowing calculator and the same dependency
        /// on the PAC crop id.
        /// </summary>
        [DependOn("PlotPAC.PACCropId")]
        public RightType PPPlowingRightType
        {
            get { return PPPlowingRightTypeCalculator.CalculateRightTypeForGroupedPlotView(CreateDataProvider()); }
        }

        /// <summary>
        /// Depends on both the PAC crop id and the PAC PPConversion flag, so ResetPPConversion
        /// changes one of its inputs.
        /// </summary>
        [DependOn("PlotPAC.PACCropId")]
        [DependOn("PlotPAC.PPConversion")]
        public RightType MandatoryReimplantationRightType
        {
            get { return MandatoryReimplantationRightTypeCalculator.CalculateRightTypeForGroupedPlotView(CreateDataProvider()); }
        }

        /// <summary>
        /// Opens an edit on the PAC view only when none is already open, so an edit under way is
        /// joined rather than started again. It then sets the flag to false within that edit, and
        /// leaves the edit open for the caller to end or cancel.
        /// </summary>
        public void ResetPPConversion()
        {
            if (!PlotPAC.IsEditing)
            {
                PlotPAC.BeginEdit();
            }
            PlotPAC.PPConversion = false;
        }

        /// <summary>
        /// Same pattern as ResetPPConversion, for the plowing flag only.
        /// </summary>
        public void ResetPPPlowing()
        {
            if (!PlotPAC.IsEditing)
            {
                PlotPAC.BeginEdit();
            }
            PlotPAC.PPPlowing = false;
        }

        /// <summary>
        /// Same pattern for the reimplantation flag. Each reset touches only its own flag, so
        /// clearing several takes several calls.
        /// </summary>
        public void ResetMandatoryReimplantation()
        {
            if (!PlotPAC.IsEditing)
            {
                PlotPAC.BeginEdit();
            }
            PlotPAC.MandatoryReimplantation = false;
        }

        /// <summary>
        /// Builds a new provider on every call, from the module's islet and location data providers
        /// and this view. Module must be set here; IsletDomTomRightType checks for that before
        /// calling, while the calculator-based properties call straight in.
        /// </summary>
        private IGroupedPlotViewDataProvider CreateDataProvider()
        {
            return new GroupedPlotViewDataProvider(Module.InstanceFor<LookupIsletDataProvider>(), Module.InstanceFor<LocationDataProvider>(), this);
        }
    }
}
