using Lanlavik.Data;
using Lanlavik.PV.Core.Map.Representation.ConfigAspect;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.Resources;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using System;

namespace Lanlavik.PV.Core.List.Crop.InputCrop
{
    /// <summary>
    /// Represents a view of CropDescription.
    /// </summary>
    public class CropDescriptionView : EntityViewBase<CropDescription>
    {
        /// <summary>
        /// Description of <see cref="CropDescriptionView"/>.
        /// </summary>
        public static readonly EntityInstanceProperty<CropDescription, CropDescriptionView> CropDescriptionViewInstance = new EntityInstanceProperty<CropDescription, CropDescriptionView>();

        /// <summary>
        /// Description of <see cref="Name"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly EntityValueProperty<CropDescription, CropDescriptionView, string> NameProperty = new EntityValueProperty<CropDescription, CropDescriptionView, string>("Name");

        /// <summary>
        /// Description of <see cref="NationalId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly EntityValueProperty<CropDescription, CropDescriptionView, Guid> NationalIdProperty = new EntityValueProperty<CropDescription, CropDescriptionView, Guid>("NationalId");

        /// <summary>
        /// Description of <see cref="FertiCropId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly EntityValueProperty<CropDescription, CropDescriptionView, Guid> FertiCropIdProperty = new EntityValueProperty<CropDescription, CropDescriptionView, Guid>("FertiCropId");

        /// <summary>
        /// Description of <see cref="PACCropId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly EntityValueProperty<CropDescription, CropDescriptionView, Guid?> PACCropIdProperty = new EntityValueProperty<CropDescription, CropDescriptionView, Guid?>("PACCropId");

        /// <summary>
        /// Description of <see cref="PACSpecificationId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly EntityValueProperty<CropDescription, CropDescriptionView, Guid?> PACSpecificationIdProperty = new EntityValueProperty<CropDescription, CropDescriptionView, Guid?>("PACSpecificationId");

        /// <summary>
        /// Description of <see cref="ObjectiveYield"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly EntityValueProperty<CropDescription, CropDescriptionView, decimal> ObjectiveYieldProperty = new EntityValueProperty<CropDescription, CropDescriptionView, decimal>("ObjectiveYield");

        /// <summary>
        /// Description of <see cref="IsPerennial"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly EntityValueProperty<CropDescription, CropDescriptionView, short> IsPerennialProperty = new EntityValueProperty<CropDescription, CropDescriptionView, short>("IsPerennial");

        /// <summary>
        /// Description of <see cref="ImageId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly EntityValueProperty<CropDescription, CropDescriptionView, Guid> ImageIdProperty = new EntityValueProperty<CropDescription, CropDescriptionView, Guid>("ImageId");

        /// <summary>
        /// URL box of the Image computed.
        /// </summary>
        [DependOn("ImageId")]
        public object PathImageComputed
        {
            get
            {
                // Calls KeyToImage twice with the same ImageId: once to test for null, once to
                // read IdResource. Returns null when no image is registered for ImageId, including
                // Guid.Empty. The [DependOn("ImageId")] attribute ties refreshes of this value to
                // changes of ImageId.
                return Module.InstanceFor<ImageDataProvider>(ImageDataProvider.ContextDescription).KeyToImage(ImageId) == null ? null : Module.InstanceFor<ImageDataProvider>(ImageDataProvider.ContextDescription).KeyToImage(ImageId).IdResource;
            }
        }

        /// <summary>
        /// Description of <see cref="Aspect"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly EntityReferenceProperty<CropDescription, CropDescriptionView, Aspect, AspectView> AspectProperty = new EntityReferenceProperty<CropDescription, CropDescriptionView, Aspect, AspectView>("Aspect");

        /// <summary>
        /// Description of <see cref="SowingPeriodCode"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly EntityValueProperty<CropDescription, CropDescriptionView, string> SowingPeriodCodeProperty = new EntityValueProperty<CropDescription, CropDescriptionView, string>("SowingPeriodCode");

        /// <summary>
        /// Description of <see cref="SpeciesQualifierCode"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly EntityValueProperty<CropDescription, CropDescriptionView, string> SpeciesQualifierCodeProperty = new EntityValueProperty<CropDescription, CropDescriptionView, string>("SpeciesQualifierCode");

        /// <summary>
        /// Description of <see cref="Code"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly EntityValueProperty<CropDescription, CropDescriptionView, string> CodeProperty = new EntityValueProperty<CropDescription, CropDescriptionView, string>("Code");

        /// <summary>
        /// Description of <see cref="CodeRN"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly EntityValueProperty<CropDescription, CropDescriptionView, string> CodeRNProperty = new EntityValueProperty<CropDescription, CropDescriptionView, string>("CodeRN");

        /// <summary>
        /// Description of <see cref="IsVisible"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly EntityValueProperty<CropDescription, CropDescriptionView, short> IsVisibleProperty = new EntityValueProperty<CropDescription, CropDescriptionView, short>("IsVisible");

        /// <summary>
        /// Description of <see cref="YieldUnitId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly EntityValueProperty<CropDescription, CropDescriptionView, Guid> YieldUnitIdProperty = new EntityValueProperty<CropDescription, CropDescriptionView, Guid>("YieldUnitId");

        /// <summary>
        /// Description of <see cref="EstimatedHarvestDate"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly EntityValueProperty<CropDescription, CropDescriptionView, DateTime?> EstimatedHarvestDateProperty = new EntityValueProperty<CropDescription, CropDescriptionView, DateTime?>("EstimatedHarvestDate");

        /// <summary>
        /// Description of <see cref="EstimatedSowingDate"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly EntityValueProperty<CropDescription, CropDescriptionView, DateTime?> EstimatedSowingDateProperty = new EntityValueProperty<CropDescription, CropDescriptionView, DateTime?>("EstimatedSowingDate");

        /// <summary>
        /// Description of <see cref="BotanicalSpecies"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly EntityReferenceProperty<CropDescription, CropDescriptionView, BotanicalSpecies, BotanicalSpeciesView> BotanicalSpeciesProperty = new EntityReferenceProperty<CropDescription, CropDescriptionView, BotanicalSpecies, BotanicalSpeciesView>("BotanicalSpecies");

        /// <summary>
        /// Description of <see cref="CropDestinationId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, int?> CropDestinationIdProperty = new ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, int?>("CropDestinationId");

        /// <summary>
        /// Description of <see cref="ResiduesId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, int?> ResiduesIdProperty = new ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, int?>("ResiduesId");

        /// <summary>
        /// Description of <see cref="RegrowthId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, int?> RegrowthIdProperty = new ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, int?>("RegrowthId");

        /// <summary>
        /// Description of <see cref="DestructionModeId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, int?> DestructionModeIdProperty = new ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, int?>("DestructionModeId");

        /// <summary>
        /// Description of <see cref="MinistryCode"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, string> MinistryCodeProperty = new ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, string>("MinistryCode");

        /// <summary>
        /// Description of <see cref="ResidueYield"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, decimal> ResidueYieldProperty = new ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, decimal>("ResidueYield");

        /// <summary>
        /// Description of <see cref="ResidueYieldUnitId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly EntityValueProperty<CropDescription, CropDescriptionView, Guid> ResidueYieldUnitIdProperty = new EntityValueProperty<CropDescription, CropDescriptionView, Guid>("ResidueYieldUnitId");

        /// <summary>
        /// Description of <see cref="IsExportedGrapeStalks"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, bool> IsExportedGrapeStalksProperty = new ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, bool>("IsExportedGrapeStalks");

        /// <summary>
        /// Description of <see cref="IsExportMethodWithCropResidue"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, bool> IsExportMethodWithCropResidueProperty = new ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, bool>("IsExportMethodWithCropResidue");

        /// <summary>
        /// Description of <see cref="OFAGCropId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, Guid?> OFAGCropIdProperty = new ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, Guid?>("OFAGCropId");

        /// <summary>
        /// Description of <see cref="NormCropId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public static readonly ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, Guid?> NormCropIdProperty = new ViewBase<CropDescription>.EntityValueProperty<CropDescriptionView, Guid?>("NormCropId");

        /// <summary>
        /// Initializes static members of the <see cref="CropDescriptionView"/> class.
        /// </summary>
        static CropDescriptionView()
        {
            // These handlers are static and subscribed once per type, so every CropDescriptionView
            // shares them. Each handler reaches the affected instance through e.EntityView, not
            // through "this".
            NationalIdProperty.Changed += NationalIdProperty_Changed;
            // The Name and NationalId handlers fill each other: setting NationalId from Name fires
            // NationalIdProperty_Changed. That handler does nothing then, because Name is already
            // non-empty. Likewise Name set from NationalId finds NationalId non-empty, so the pair
            // cannot loop.
            NameProperty.Changed += NameProperty_Changed;
            EstimatedSowingDateProperty.Changing += EstimatedSowingDateProperty_Changing;
            EstimatedHarvestDateProperty.Changing += EstimatedHarvestDateProperty_Changing;
        }

        /// <summary>
        /// Runs before the new harvest date is applied. It only adds a warning-level violation and
        /// does not cancel the change. A proposed value equal to DateTime.MinValue (new DateTime())
        /// is treated as an input-format error. A null proposed value does not match, so clearing
        /// the date raises no warning.
        /// </summary>
        private static void EstimatedHarvestDateProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<CropDescription, CropDescriptionView, DateTime?> e)
        {
            // The nullable DateTime is compared with a non-null DateTime. This is true only when
            // ProposedValue has a value equal to default(DateTime), and false for null.
            if (e.ProposedValue == new DateTime())
            {
                // The violation is recorded against this view's Entity under the property name
                // "EstimatedHarvestDate". The form uses that name to attach the warning to the
                // right field.
                e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef[nameof(EstimatedHarvestDate)].Violations.Add
                    (
                        BusinessErrorKindsPV.FieldRef.InputFormat,
                        BusinessViolationLevel.Warning,
                        ApplicationResourcesPV.Core_List_Crop_InputCropForm_DateError
                    );
            }
        }

        /// <summary>
        /// Runs before the new sowing date is applied and mirrors the harvest-date rule.
        /// DateTime.MinValue yields a warning, null yields none, and the change is never blocked
        /// here.
        /// </summary>
        private static void EstimatedSowingDateProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<CropDescription, CropDescriptionView, DateTime?> e)
        {
            // This is true only for a non-null default(DateTime); clearing the date (null) passes
            // silently.
            if (e.ProposedValue == new DateTime())
            {
                // The warning is keyed to "EstimatedSowingDate" on this view's Entity, with the
                // same message resource as the harvest date.
                e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef[nameof(EstimatedSowingDate)].Violations.Add
                    (
                        BusinessErrorKindsPV.FieldRef.InputFormat,
                        BusinessViolationLevel.Warning,
                        ApplicationResourcesPV.Core_List_Crop_InputCropForm_DateError
                    );
            }
        }

        /// <summary>
        /// Fills the national crop reference from the typed name, but only while no reference is
        /// set yet. An existing NationalId is never overwritten by a name change.
        /// </summary>
        private static void NameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CropDescription, CropDescriptionView, string> e)
        {
            // A null or empty name skips the lookup. Guid.Empty serves as "no national reference"
            // here.
            if (e.EntityView.NationalId == Guid.Empty && !string.IsNullOrEmpty(e.CurrentValue))
            {
                var cropProvider = e.EntityView.Module.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description);
                // The lookup uses LoadingLevel.Top with the name as FilterValue and CropInfo1
                // detail. How the filter matches names (exact or partial) is decided by
                // LookupCropDataProvider.
                var topCropFilter = new LookupCropFilter { LoadingLevel = LoadingLevel.Top, FilterValue = e.CurrentValue, CropInfoLevels = LookupCropInfoLevels.CropInfo1 };
                var lookupCrop = cropProvider.GetEntity(topCropFilter);
                // When no crop matches, nothing changes: NationalId stays Guid.Empty and
                // IsPerennial keeps its current value.
                if (lookupCrop != null)
                {
                    // Setting NationalId here fires NationalIdProperty_Changed. That handler
                    // leaves Name alone because Name is already non-empty.
                    e.EntityView.NationalId = lookupCrop.Id;
                    // IsPerennial is copied from the reference crop so that it stays consistent
                    // with the chosen national crop.
                    e.EntityView.IsPerennial = lookupCrop.IsPerennial;
                }
            }
        }

        /// <summary>
        /// Fills the name from the national crop reference, but only while the name is empty. A
        /// name the user already typed is never replaced.
        /// </summary>
        private static void NationalIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CropDescription, CropDescriptionView, Guid> e)
        {
            // Guid.Empty means no reference, so clearing NationalId does not clear or change Name.
            if (string.IsNullOrEmpty(e.EntityView.Name) && e.CurrentValue != Guid.Empty)
            {
                // This looks up the crop by id; a null result leaves Name and IsPerennial
                // untouched.
                var lookupCrop = e.EntityView.Module.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(e.CurrentValue);
                if (lookupCrop != null)
                {
                    // Setting Name fires NameProperty_Changed. That handler does nothing because
                    // NationalId is already non-empty.
                    e.EntityView.Name = lookupCrop.Name;
                    // IsPerennial follows the reference crop whenever a name is derived from it.
                    e.EntityView.IsPerennial = lookupCrop.IsPerennial;
                }
            }
        }

        /// <summary>
        /// Gets/sets <see cref="Name"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public string Name
        {
            get { return GetValue(NameProperty); }
            // Setting a value raises NameProperty_Changed, which may look up and set NationalId
            // and IsPerennial.
            set { SetValue(NameProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="NationalId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public Guid NationalId
        {
            get { return GetValue(NationalIdProperty); }
            // Setting a value raises NationalIdProperty_Changed, which may also set Name and
            // IsPerennial.
            set { SetValue(NationalIdProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="FertiCropId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public Guid FertiCropId
        {
            get { return GetValue(FertiCropIdProperty); }
            set { SetValue(FertiCropIdProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="PACCropId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public Guid? PACCropId
        {
            get { return GetValue(PACCropIdProperty); }
            set { SetValue(PACCropIdProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="PACSpecificationId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public Guid? PACSpecificationId
        {
            get { return GetValue(PACSpecificationIdProperty); }
            set { SetValue(PACSpecificationIdProperty, value); }
        }
        /// <summary>
        /// Gets/sets <see cref="ObjectiveYield"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public decimal ObjectiveYield
        {
            get { return GetValue(ObjectiveYieldProperty); }
            set { SetValue(ObjectiveYieldProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="IsPerennial"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public short IsPerennial
        {
            // IsPerennial is a short, not a bool. The name and national-reference handlers copy it
            // straight from the lookup crop.
            get { return GetValue(IsPerennialProperty); }
            set { SetValue(IsPerennialProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="ImageId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public Guid ImageId
        {
            get { return GetValue(ImageIdProperty); }
            set { SetValue(ImageIdProperty, value); }
        }

        /// <summary>
        /// Gets <see cref="Aspect"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public AspectView Aspect
        {
            // Read-only here: AspectView is exposed through its reference property, not replaced
            // through this view.
            get { return GetValue(AspectProperty); }
        }

        /// <summary>
        /// Gets/sets <see cref="SowingPeriodCode"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public string SowingPeriodCode
        {
            get { return GetValue(SowingPeriodCodeProperty); }
            set { SetValue(SowingPeriodCodeProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="SpeciesQualifierCode"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public string SpeciesQualifierCode
        {
            get { return GetValue(SpeciesQualifierCodeProperty); }
            set { SetValue(SpeciesQualifierCodeProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="Code"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public string Code
        {
            get { return GetValue(CodeProperty); }
            set { SetValue(CodeProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="CodeRN"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public string CodeRN
        {
            get { return GetValue(CodeRNProperty); }
            set { SetValue(CodeRNProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="IsVisible"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public short IsVisible
        {
            get { return GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="YieldUnitId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public Guid YieldUnitId
        {
            get { return GetValue(YieldUnitIdProperty); }
            set { SetValue(YieldUnitIdProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="EstimatedHarvestDate"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public DateTime? EstimatedHarvestDate
        {
            // Assigning new DateTime() raises a warning through
            // EstimatedHarvestDateProperty_Changing; null is accepted without warning.
            get { return GetValue(EstimatedHarvestDateProperty); }
            set { SetValue(EstimatedHarvestDateProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="EstimatedSowingDate"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public DateTime? EstimatedSowingDate
        {
            // Assigning new DateTime() raises a warning through
            // EstimatedSowingDateProperty_Changing; null is accepted without warning.
            get { return GetValue(EstimatedSowingDateProperty); }
            set { SetValue(EstimatedSowingDateProperty, value); }
        }

        /// <summary>
        /// Gets <see cref="BotanicalSpecies"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public BotanicalSpeciesView BotanicalSpecies
        {
            // Read-only reference. ResidueManagementLabel reads its Code and refreshes when
            // BotanicalSpecies.Code changes.
            get { return GetValue(BotanicalSpeciesProperty); }
        }

        /// <summary>
        /// Gets/sets <see cref="CropDestinationId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public int? CropDestinationId
        {
            get { return GetValue(CropDestinationIdProperty); }
            set { SetValue(CropDestinationIdProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="ResiduesId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public int? ResiduesId
        {
            get { return GetValue(ResiduesIdProperty); }
            set { SetValue(ResiduesIdProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="RegrowthId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public int? RegrowthId
        {
            get { return GetValue(RegrowthIdProperty); }
            set { SetValue(RegrowthIdProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="DestructionModeId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public int? DestructionModeId
        {
            get { return GetValue(DestructionModeIdProperty); }
            set { SetValue(DestructionModeIdProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="MinistryCode"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public string MinistryCode
        {
            get { return GetValue(MinistryCodeProperty); }
            set { SetValue(MinistryCodeProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="ResidueYield"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public decimal ResidueYield
        {
            get { return GetValue(ResidueYieldProperty); }
            set { SetValue(ResidueYieldProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="ResidueYieldUnitId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public Guid ResidueYieldUnitId
        {
            get { return GetValue(ResidueYieldUnitIdProperty); }
            set { SetValue(ResidueYieldUnitIdProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="IsExportedGrapeStalks"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public bool IsExportedGrapeStalks
        {
            get { return GetValue(IsExportedGrapeStalksProperty); }
            set { SetValue(IsExportedGrapeStalksProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="IsExportMethodWithCropResidue"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public bool IsExportMethodWithCropResidue
        {
            get { return GetValue(IsExportMethodWithCropResidueProperty); }
            set { SetValue(IsExportMethodWithCropResidueProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="OFAGCropId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public Guid? OFAGCropId
        {
            get { return GetValue(OFAGCropIdProperty); }
            set { SetValue(OFAGCropIdProperty, value); }
        }

        /// <summary>
        /// Gets/sets <see cref="NormCropId"/> property of <see cref="CropDescription"/> entity.
        /// </summary>
        public Guid? NormCropId
        {
            get { return GetValue(NormCropIdProperty); }
            set { SetValue(NormCropIdProperty, value); }
        }

        /// <summary>
        /// Gets the foreground color matching the referential state of the national crop.
        /// </summary>
        [DependOn("NationalId")]
        public string ReferentialForeground
        {
            get
            {
                // Each read queries the lookup provider by NationalId. [DependOn("NationalId")]
                // makes the binding refresh when the reference changes.
                var crop = Module.InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(NationalId);
                // Falls back to "Black" when no crop matches, for example when NationalId is
                // Guid.Empty. Otherwise the colour comes from the crop's referential and
                // visibility flags.
                return crop == null ? "Black" : Common.Lookup.PVLookupHelper.GetForeground(crop.IsReferential, crop.IsVisible);
            }
        }

        /// <summary>
        /// Gets the label of tab to manage crop residues (fruit vine cuttings or other crop residues).
        /// </summary>
        [DependOn("BotanicalSpecies.Code")]
        public string ResidueManagementLabel
        {
            get
            {
                // The null-conditional makes a missing BotanicalSpecies behave like a non-matching
                // code, so the generic residues label is used. string.Equals here is ordinal and
                // case-sensitive, so only the exact code "ZMO" selects the vine-cuttings label.
                if (string.Equals(BotanicalSpecies?.Code, "ZMO"))
                {
                    // Label for the vine-cuttings variant of the residue tab.
                    return ApplicationResources.Instance.GetString(ApplicationResourcesPV.Core_List_Crop_InputCropForm_VineCuttingsManagement);
                }
                else
                {
                    // Default label for every other species and for a missing species.
                    return ApplicationResources.Instance.GetString(ApplicationResourcesPV.Core_List_Crop_InputCropForm_Residues);
                }
            }
        }
    }
}
