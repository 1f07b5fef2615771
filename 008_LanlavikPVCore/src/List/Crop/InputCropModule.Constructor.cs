/*
 * Sets up a list-editing module for crop records by connecting it to shared data and lookup
 * events. The constructor passes two option flags to PVModule<Crop, CropView>. It then subscribes
 * this instance's handlers to current-item, command and save events, and to change, default-value
 * and lazy-load events on the crop, description, growth-stage and variety views. It also
 * subscribes to lookup initialization events and to footer notifications. The using aliases close
 * the generic UILookupModuleBase over each lookup's module, entity, view, key and filter types,
 * and each alias's LookupEvents table is indexed by the property whose lookup it configures. No
 * work happens at construction beyond subscribing; the handlers get control only when those events
 * fire.
 */
namespace Lanlavik.PV.Core.List.Crop
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.PV.Common.List.Crop;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Core.List.Crop.InputCrop;
    using Lanlavik.PV.Core.List.Unit;
    using Lanlavik.PV.Core.Parcels.Plot;
    using Lanlavik.PV.Core.UIEntityForm;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Lookups;

    using UILookupModuleCrop = Lanlavik.Windows.Lookups.Internal.UILookupModuleBase<LookupCropModule, Lanlavik.PV.Common.List.Crop.LookupCrop, LookupCropView, System.Guid, Lanlavik.PV.Common.List.Crop.LookupCropFilter,
        Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.LookupCropFilter>>;
    using UILookupModuleGrowthStage = Lanlavik.Windows.Lookups.Internal.UILookupModuleBase<LookupGrowthStageModule, Lanlavik.PV.Common.List.Crop.LookupGrowthStage, LookupGrowthStageView,
        System.Guid, Lanlavik.PV.Common.List.Crop.LookupGrowthStageFilter, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.LookupGrowthStageFilter>>;

    using UILookupModuleReferentialCrop = Lanlavik.Windows.Lookups.Internal.UILookupModuleBase<LookupCropReferentialModule, Lanlavik.Windows.Lookups.ValueEntity<System.String>, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.Windows.Lookups.ValueEntity<System.String>>,
        System.String, Lanlavik.PV.Common.List.Crop.LookupCropFilter, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.LookupCropFilter>>;
    using UILookupModuleReferentialGrowthStage = Lanlavik.Windows.Lookups.Internal.UILookupModuleBase<LookupGrowthStageReferentialModule, Lanlavik.Windows.Lookups.ValueEntity<System.String>, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.Windows.Lookups.ValueEntity<System.String>>,
                                   System.String, Lanlavik.PV.Common.List.Crop.LookupGrowthStageFilter, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.LookupGrowthStageFilter>>;
    using UILookupModuleUnit = Lanlavik.Windows.Lookups.Internal.UILookupModuleBase<Lanlavik.PV.Core.List.Unit.LookupUnitModule, Lanlavik.PV.Common.List.Unit.LookupUnit, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Unit.LookupUnit>, System.Guid, Lanlavik.PV.Common.List.Unit.LookupUnitFilter, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Unit.LookupUnitFilter>>;
    using UILookupModuleVariety = Lanlavik.Windows.Lookups.Internal.UILookupModuleBase<LookupVarietyModule, Lanlavik.PV.Common.List.Crop.LookupVariety, LookupVarietyView,
        System.Guid, Lanlavik.PV.Common.List.Crop.LookupVarietyFilter, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.LookupVarietyFilter>>;
    using UILookupModuleReferentialVariety = Lanlavik.Windows.Lookups.Internal.UILookupModuleBase<LookupVarietyReferentialModule, Lanlavik.Windows.Lookups.ValueEntity<System.String>, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.Windows.Lookups.ValueEntity<System.String>>,
                                    System.String, Lanlavik.PV.Common.List.Crop.LookupVarietyFilter, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.LookupVarietyFilter>>;
    using UILookupModuleEDISpeciesQualifierCode = Lanlavik.Windows.Lookups.Internal.UILookupModuleBase<LookupEDISpeciesQualifierModule, Lanlavik.PV.Common.List.Crop.LookupEDISpeciesQualifier, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.LookupEDISpeciesQualifier>, 
        System.String, Lanlavik.PV.Common.List.Crop.LookupEDISpeciesQualifierFilter, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.LookupEDISpeciesQualifierFilter>>;
    using UILookupModuleLookupBotanicalSpecies = Lanlavik.Windows.Lookups.Internal.UILookupModuleBase<LookupBotanicalSpeciesModule, Lanlavik.PV.Common.List.Crop.LookupBotanicalSpecies, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.LookupBotanicalSpecies>,
                                         int, Lanlavik.PV.Common.List.Crop.LookupBotanicalSpeciesFilter, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.LookupBotanicalSpeciesFilter>>;
    using UILookupModuleCropDestination = Lanlavik.Windows.Lookups.Internal.UILookupModuleBase<Lanlavik.PV.Core.Parcels.Plot.LookupCropDestinationModule, Lanlavik.PV.Common.Parcels.Plot.LookupCropDestination,
                                    Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Parcels.Plot.LookupCropDestination>, int,
                                    Lanlavik.PV.Common.Parcels.Plot.LookupCropDestinationFilter,
                                    Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Parcels.Plot.LookupCropDestinationFilter>>;
    using UILookupModuleResidues = Lanlavik.Windows.Lookups.Internal.UILookupModuleBase<Lanlavik.PV.Core.Parcels.Plot.LookupResiduesModule, Lanlavik.PV.Common.Parcels.Plot.LookupResidues,
                                    Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Parcels.Plot.LookupResidues>, int,
                                    Lanlavik.PV.Common.Parcels.Plot.LookupResiduesFilter,
                                    Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Parcels.Plot.LookupResiduesFilter>>;
    using UILookupModuleLinkFertiCrop = Lanlavik.Windows.Lookups.Internal.UILookupModuleBase<LookupFertiCropModule, Lanlavik.PV.Common.List.Crop.LookupFertiCrop, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.LookupFertiCrop>, System.Guid, Lanlavik.PV.Common.List.Crop.LookupFertiCropFilter, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.LookupFertiCropFilter>>;
    using UILookupModuleLinkPACCrop = Lanlavik.Windows.Lookups.Internal.UILookupModuleBase<LookupPACCropModule, Lanlavik.PV.Common.List.Crop.LookupPACCrop, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.LookupPACCrop>, System.Guid, Lanlavik.PV.Common.List.Crop.LookupPACCropFilter, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.LookupPACCropFilter>>;
    using UILookupModulePACSpecification = Lanlavik.Windows.Lookups.Internal.UILookupModuleBase<Lanlavik.PV.Core.Parcels.Plot.LookupPACSpecificationModule, Lanlavik.PV.Common.Parcels.Plot.LookupPACSpecification, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Parcels.Plot.LookupPACSpecification>, System.Guid, Lanlavik.PV.Common.Parcels.Plot.LookupPACSpecificationFilter, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Parcels.Plot.LookupPACSpecificationFilter>>;
    using UILookupModuleLinkOFAGCrop = Lanlavik.Windows.Lookups.Internal.UILookupModuleBase<LookupOFAGCropModule, Lanlavik.PV.Common.List.Crop.LookupOFAGCrop, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.LookupOFAGCrop>, System.Guid, Lanlavik.PV.Common.List.Crop.LookupOFAGCropFilter, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.LookupOFAGCropFilter>>;
    using UILookupModuleLinkNormCrop = Lanlavik.Windows.Lookups.Internal.UILookupModuleBase<LookupNormCropModule, Lanlavik.PV.Common.List.Crop.LookupNormCrop, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.LookupNormCrop>, System.Guid, Lanlavik.PV.Common.List.Crop.LookupNormCropFilter, Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.List.Crop.LookupNormCropFilter>>;

    /// <summary>
    /// A module created for CRUD on entity Crop.
    /// </summary>
    public partial class InputCropModule : PVModule<Crop, CropView>
    {
        #region Fields

        /// <summary>
        /// Starts empty and, being readonly, keeps the same list object for the module's lifetime,
        /// so it can be cleared or appended to but not replaced by another list.
        /// </summary>
        private readonly List<GrowthStageView> _deletedGrowthStages = new List<GrowthStageView>();
        /// <summary>
        /// Holds bare Guid values rather than view objects, unlike the growth-stage list above. It
        /// is likewise readonly and starts empty.
        /// </summary>
        private readonly List<Guid> _deletedVarietiesIds = new List<Guid>();

        /// <summary>
        /// Starts as Guid.Empty, so any read before an assignment sees the empty Guid rather than a
        /// real identifier; this constructor never sets it.
        /// </summary>
        private Guid _oldCropNationalId = Guid.Empty;

        /// <summary>
        /// Same Guid.Empty starting value as the field above, and also left unset by this
        /// constructor.
        /// </summary>
        private Guid _oldUnitId = Guid.Empty;

        #endregion Fields

        /// <summary>
        /// Field initializers run before this base call, so both lists and both Guid fields already
        /// hold their starting values when the base constructor runs. The two option flags are
        /// passed through unchanged.
        /// </summary>
        public InputCropModule()
            : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            // The preview and the plain current-item change events get separate handlers.
            CurrentItemsProperty.CurrentItemChange += CurrentItemsProperty_CurrentItemChange;
            CurrentItemsProperty.PreviewCurrentItemChange += CurrentItemsProperty_PreviewCurrentItemChange;
            // Command preview and save completion on the shared Manager are both routed to this
            // module.
            Manager.PreviewCommandExecuted += Manager_PreviewCommandExecuted;
            Manager.SaveExecuted += Manager_SaveExecuted;
            // Growth stages, varieties and crop export each subscribe to LoadingValueOnVisible;
            // this constructor loads none of those values itself.
            CropView.GrowthStagesProperty.LoadingValueOnVisible += GrowthStagesProperty_LoadingValueOnVisible;

            CropView.VarietiesProperty.LoadingValueOnVisible += VarietiesProperty_LoadingValueOnVisible;
            CropView.CropExportProperty.LoadingValueOnVisible += CropExportProperty_LoadingValueOnVisible;
            // NationalId, YieldUnitId and FertiCropId on the description view each get a Changing
            // and a Changed handler. The description properties subscribed further down get a
            // Changed handler only.
            CropDescriptionView.NationalIdProperty.Changing += NationalIdProperty_Changing;
            CropDescriptionView.NationalIdProperty.Changed  += NationalIdProperty_Changed;
            BotanicalSpeciesView.IdProperty.Changed += IdProperty_Changed;
            CropDescriptionView.YieldUnitIdProperty.Changing += YieldUnitIdProperty_Changing;
            CropDescriptionView.YieldUnitIdProperty.Changed += YieldUnitIdPropertyChanged;
            CropDescriptionView.FertiCropIdProperty.Changing += FertiCropIdProperty_Changing;
            CropDescriptionView.FertiCropIdProperty.Changed += FertiCropIdProperty_Changed;
            // NameProperty_Changed is also attached to VarietyView.NameProperty further down. One
            // handler therefore serves both crop-description and variety name changes, and editing
            // it affects both.
            CropDescriptionView.NameProperty.Changed += NameProperty_Changed;

            // Each link or unit property here has its own Changed handler, with no Changing
            // counterpart.
            CropDescriptionView.PACCropIdProperty.Changed += PACCropIdProperty_Changed;
            CropDescriptionView.CropDestinationIdProperty.Changed += CropDestinationIdProperty_Changed;
            CropDescriptionView.ResidueYieldUnitIdProperty.Changed += ResidueYieldUnitIdProperty_Changed;
            CropDescriptionView.OFAGCropIdProperty.Changed += OFAGCropIdProperty_Changed;
            CropDescriptionView.NormCropIdProperty.Changed += NormCropIdProperty_Changed;

            // Default values for new crops, growth stages and varieties come from three separate
            // handlers, each subscribed through the view's instance member.
            CropView.CropViewInstance.SetDefaultValues += CropViewInstance_SetDefaultValues;
            GrowthStageView.GrowthStageViewInstance.SetDefaultValues += GrowthStageViewInstance_SetDefaultValues;
            VarietyView.VarietyViewInstance.SetDefaultValues += VarietyViewInstance_SetDefaultValues;
            VarietyView.NameProperty.Changed += NameProperty_Changed;
            VarietyView.CodeProperty.Changed += CodeProperty_Changed;
            // Variety and growth-stage NationalId use their own Changing handlers, distinct from
            // NationalIdProperty_Changing attached to the crop description.
            VarietyView.NationalIdProperty.Changing += VarietyNationalIdProperty_Changing;
            GrowthStageView.NationalIdProperty.Changing += GrowthStageNationalIdProperty_Changing;

            // Only this line spells out the delegate type,
            // EventHandler<InitializeLookupModuleEventArgs<LookupCropFilter>>; the following lines
            // rely on method-group conversion. InputCropModule_Initialize is bound to lookups with
            // crop, growth-stage, unit, variety, species-qualifier and botanical-species filters.
            // The compiler therefore picks, per line, the signature that matches that lookup's
            // Initialize event.
            UILookupModuleCrop.LookupEvents[CropView.IdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupCropFilter>>(this.InputCropModule_Initialize);
            // The crop lookup is keyed by two properties, Id and NationalId. Each key has its own
            // event entry, and both route to the shared initializer.
            UILookupModuleCrop.LookupEvents[CropDescriptionView.NationalIdProperty].Initialize += this.InputCropModule_Initialize;
            // The referential lookups use string keys and ValueEntity<string> rows. They still
            // share filter types with their non-referential counterparts, so the same initializer
            // signature fits them.
            UILookupModuleReferentialCrop.LookupEvents[CropDescriptionView.NameProperty].Initialize += this.InputCropModule_Initialize;
            UILookupModuleGrowthStage.LookupEvents[GrowthStageView.NationalIdProperty].Initialize += this.InputCropModule_Initialize;
            UILookupModuleReferentialGrowthStage.LookupEvents[GrowthStageView.NameProperty].Initialize += this.InputCropModule_Initialize;
            // UILookupModuleUnit is also keyed by ResidueYieldUnitIdProperty below, where
            // Initialize_ResidueYieldUnit is attached instead. The property key keeps the two unit
            // lookups configured separately.
            UILookupModuleUnit.LookupEvents[CropDescriptionView.YieldUnitIdProperty].Initialize += this.InputCropModule_Initialize;
            UILookupModuleVariety.LookupEvents[VarietyView.NationalIdProperty].Initialize += this.InputCropModule_Initialize;
            UILookupModuleReferentialVariety.LookupEvents[VarietyView.NameProperty].Initialize += this.InputCropModule_Initialize;
            UILookupModuleEDISpeciesQualifierCode.LookupEvents[CropDescriptionView.SpeciesQualifierCodeProperty].Initialize += this.InputCropModule_Initialize;
            UILookupModuleLookupBotanicalSpecies.LookupEvents[BotanicalSpeciesView.IdProperty].Initialize += this.InputCropModule_Initialize;
            // From here on, each link lookup gets a dedicated initializer instead of the shared
            // InputCropModule_Initialize.
            UILookupModuleLinkFertiCrop.LookupEvents[CropDescriptionView.FertiCropIdProperty].Initialize += Initialize_LookupFertiCrop;
            UILookupModuleLinkPACCrop.LookupEvents[CropDescriptionView.PACCropIdProperty].Initialize += Initialize_LookupPACCrop;
            UILookupModulePACSpecification.LookupEvents[CropDescriptionView.PACSpecificationIdProperty].Initialize += Initialize_LookupPACSpecification;
            // Crop destination and residues lookups are keyed by int rather than Guid, per their
            // aliases, but are attached the same way.
            UILookupModuleCropDestination.LookupEvents[CropDescriptionView.CropDestinationIdProperty].Initialize += Initialize_LookupCropDestination;
            UILookupModuleResidues.LookupEvents[CropDescriptionView.ResiduesIdProperty].Initialize += Initialize_LookupResidues;
            UILookupModuleUnit.LookupEvents[CropDescriptionView.ResidueYieldUnitIdProperty].Initialize += Initialize_ResidueYieldUnit;
            UILookupModuleLinkOFAGCrop.LookupEvents[CropDescriptionView.OFAGCropIdProperty].Initialize += Initialize_LookupOFAGCrop;
            UILookupModuleLinkNormCrop.LookupEvents[CropDescriptionView.NormCropIdProperty].Initialize += Initialize_LookupNormCrop;

            // The crop list and varieties subscribe only to DeleteRequestMessage. Growth stages
            // subscribe to both DeleteRequestMessage and DeleteItems.
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
            CropView.GrowthStagesProperty.DeleteRequestMessage += GrowthStagesProperty_DeleteRequestMessage;
            CropView.GrowthStagesProperty.DeleteItems += GrowthStagesProperty_DeleteItems;
            CropView.VarietiesProperty.DeleteRequestMessage += VarietiesProperty_DeleteRequestMessage;

            // The crop, variety and unit footer notifier descriptions all feed the same
            // InputCropModule_Notified handler, so it receives notifications from any of the
            // three.
            InstanceFor(Lanlavik.PV.Core.List.ListFooterNotifierDescriptions.CropFooterNotifierDescription).Notified += InputCropModule_Notified;
            InstanceFor(Lanlavik.PV.Core.List.ListFooterNotifierDescriptions.VarietyFooterNotifierDescription).Notified += InputCropModule_Notified;
            InstanceFor(Lanlavik.PV.Core.List.ListFooterNotifierDescriptions.UnitFooterNotifierDescription).Notified += InputCropModule_Notified;
        }
    }
}
