/*
 * Exposes the import association entity IEAssociations to the view layer as seventeen typed lists
 * of recognition views, one per kind of imported item such as crops, units, plots, operations or
 * equipment. Each list is described by a static EntityListProperty that pairs the entity and its
 * view with the element type and its view, keyed by the name of the entity member it maps. A
 * static constructor subscribes to the instance descriptor's SetDefaultValues event so that each
 * new entity starts with every list present and empty. Each read-only property returns its list by
 * passing its descriptor to the base class GetValue.
 */
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data;
using System.Collections.Generic;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Import.WizardImport
{
    /// <summary>
    /// List des associations lors de l'import
    /// </summary>
    public class IEAssociationsView : EntityViewBase<IEAssociations>
    {
        /// <summary>
        /// Descriptor for the view as a whole; unlike the list descriptors it takes no member name,
        /// and its SetDefaultValues event is the hook the static constructor uses to fill a new
        /// entity.
        /// </summary>
        public static readonly EntityInstanceProperty<IEAssociations, IEAssociationsView> IEAssociationsViewInstance =
            new EntityInstanceProperty<IEAssociations, IEAssociationsView>();

        /// <summary>
        /// The string is the name of the IEAssociations member this list maps, the same member the
        /// static constructor assigns; the compiler does not tie the two together, so a rename has
        /// to be made in both places.
        /// </summary>
        public static readonly EntityListProperty<IEAssociations, IEAssociationsView, JuridicalStatusRecognition, JuridicalStatusRecognitionView> RecoJuridicalStatusProperty =
            new EntityListProperty<IEAssociations, IEAssociationsView, JuridicalStatusRecognition, JuridicalStatusRecognitionView>("RecoJuridicalStatus");

        /// <summary>
        /// Singular name, unlike most of the other lists; the string must keep the exact spelling
        /// of the entity member RecoFarmLaborKind.
        /// </summary>
        public static readonly EntityListProperty<IEAssociations, IEAssociationsView, FarmLaborKindRecognition, FarmLaborKindRecognitionView> RecoFarmLaborKindProperty =
            new EntityListProperty<IEAssociations, IEAssociationsView, FarmLaborKindRecognition, FarmLaborKindRecognitionView>("RecoFarmLaborKind");

        public static readonly EntityListProperty<IEAssociations, IEAssociationsView, CropRecognition, CropRecognitionView> RecoCropsProperty =
            new EntityListProperty<IEAssociations, IEAssociationsView, CropRecognition, CropRecognitionView>("RecoCrops");

        public static readonly EntityListProperty<IEAssociations, IEAssociationsView, DestructionModeRecognition, DestructionModeRecognitionView> RecoDestructionModesProperty =
            new EntityListProperty<IEAssociations, IEAssociationsView, DestructionModeRecognition, DestructionModeRecognitionView>("RecoDestructionModes");

        public static readonly EntityListProperty<IEAssociations, IEAssociationsView, ResidueRecognition, ResidueRecognitionView> RecoResiduesProperty =
            new EntityListProperty<IEAssociations, IEAssociationsView, ResidueRecognition, ResidueRecognitionView>("RecoResidues");

        public static readonly EntityListProperty<IEAssociations, IEAssociationsView, UnitRecognition, UnitRecognitionView> RecoUnitsProperty =
            new EntityListProperty<IEAssociations, IEAssociationsView, UnitRecognition, UnitRecognitionView>("RecoUnits");

        public static readonly EntityListProperty<IEAssociations, IEAssociationsView, PlotRecognition, PlotRecognitionView> RecoPlotsProperty =
            new EntityListProperty<IEAssociations, IEAssociationsView, PlotRecognition, PlotRecognitionView>("RecoPlots");

        public static readonly EntityListProperty<IEAssociations, IEAssociationsView, LaboratoryRecognition, LaboratoryRecognitionView> RecoLaboratoriesProperty =
            new EntityListProperty<IEAssociations, IEAssociationsView, LaboratoryRecognition, LaboratoryRecognitionView>("RecoLaboratories");

        /// <summary>
        /// RecoExternalThirds and RecoSuppliers below share the element type
        /// ExternalThirdRecognition and its view, so only the name string tells the two descriptors
        /// apart.
        /// </summary>
        public static readonly EntityListProperty<IEAssociations, IEAssociationsView, ExternalThirdRecognition, ExternalThirdRecognitionView> RecoExternalThirdsProperty =
            new EntityListProperty<IEAssociations, IEAssociationsView, ExternalThirdRecognition, ExternalThirdRecognitionView>("RecoExternalThirds");

        public static readonly EntityListProperty<IEAssociations, IEAssociationsView, ExternalThirdRecognition, ExternalThirdRecognitionView> RecoSuppliersProperty =
            new EntityListProperty<IEAssociations, IEAssociationsView, ExternalThirdRecognition, ExternalThirdRecognitionView>("RecoSuppliers");

        public static readonly EntityListProperty<IEAssociations, IEAssociationsView, FarmingKindRecognition, FarmingKindRecognitionView> RecoFarmingKindsProperty =
            new EntityListProperty<IEAssociations, IEAssociationsView, FarmingKindRecognition, FarmingKindRecognitionView>("RecoFarmingKinds");

        /// <summary>
        /// RecoSupplies holds SupplyRecognition items and is distinct from RecoSuppliers above,
        /// which holds third-party recognitions.
        /// </summary>
        public static readonly EntityListProperty<IEAssociations, IEAssociationsView, SupplyRecognition, SupplyRecognitionView> RecoSuppliesProperty =
            new EntityListProperty<IEAssociations, IEAssociationsView, SupplyRecognition, SupplyRecognitionView>("RecoSupplies");

        public static readonly EntityListProperty<IEAssociations, IEAssociationsView, OperationRecognition, OperationRecognitionView> RecoOperationsProperty =
            new EntityListProperty<IEAssociations, IEAssociationsView, OperationRecognition, OperationRecognitionView>("RecoOperations");

        public static readonly EntityListProperty<IEAssociations, IEAssociationsView, TargetRecognition, TargetRecognitionView> RecoTargetsProperty =
            new EntityListProperty<IEAssociations, IEAssociationsView, TargetRecognition, TargetRecognitionView>("RecoTargets");

        public static readonly EntityListProperty<IEAssociations, IEAssociationsView, AnimalCategoryRecognition, AnimalCategoryRecognitionView> RecoAnimalCategoriesProperty =
            new EntityListProperty<IEAssociations, IEAssociationsView, AnimalCategoryRecognition, AnimalCategoryRecognitionView>("RecoAnimalCategories");

        /// <summary>
        /// RecoFarmLabors maps FarmLaborRecognition and differs from RecoFarmLaborKind, which maps
        /// FarmLaborKindRecognition.
        /// </summary>
        public static readonly EntityListProperty<IEAssociations, IEAssociationsView, FarmLaborRecognition, FarmLaborRecognitionView> RecoFarmLaborsProperty =
            new EntityListProperty<IEAssociations, IEAssociationsView, FarmLaborRecognition, FarmLaborRecognitionView>("RecoFarmLabors");

        public static readonly EntityListProperty<IEAssociations, IEAssociationsView, EquipmentRecognition, EquipmentRecognitionView> RecoEquipmentsProperty =
            new EntityListProperty<IEAssociations, IEAssociationsView, EquipmentRecognition, EquipmentRecognitionView>("RecoEquipments");

        /// <summary>
        /// The language runs a static constructor before any static field of the type is read, so
        /// the handler is attached before any code can reach IEAssociationsViewInstance.
        /// </summary>
        static IEAssociationsView()
        {
            // Runs with e.NewEntity set to the entity being created and assigns a fresh empty list
            // to each of the seventeen members; a list kind added to the class also needs a line
            // here, or this handler leaves that member uninitialised.
            IEAssociationsViewInstance.SetDefaultValues += (sender, e) =>
                                                          {
                                                              // The statement order here differs from the
                                                              // declaration order above, with RecoSupplies set
                                                              // before RecoSuppliers; the order has no effect
                                                              // because each statement writes a different member.
                                                              e.NewEntity.RecoJuridicalStatus = new List<JuridicalStatusRecognition>();
                                                              e.NewEntity.RecoFarmLaborKind = new List<FarmLaborKindRecognition>();
                                                              e.NewEntity.RecoCrops = new List<CropRecognition>();
                                                              e.NewEntity.RecoDestructionModes = new List<DestructionModeRecognition>();
                                                              e.NewEntity.RecoResidues = new List<ResidueRecognition>();
                                                              e.NewEntity.RecoUnits = new List<UnitRecognition>();
                                                              e.NewEntity.RecoPlots = new List<PlotRecognition>();
                                                              e.NewEntity.RecoLaboratories = new List<LaboratoryRecognition>();
                                                              // RecoExternalThirds and RecoSuppliers (set further
                                                              // down) receive two separate List instances, so
                                                              // adding a recognition to one never shows up in the
                                                              // other despite the shared element type.
                                                              e.NewEntity.RecoExternalThirds = new List<ExternalThirdRecognition>();
                                                              e.NewEntity.RecoFarmingKinds = new List<FarmingKindRecognition>();
                                                              e.NewEntity.RecoSupplies = new List<SupplyRecognition>();
                                                              e.NewEntity.RecoSuppliers = new List<ExternalThirdRecognition>();
                                                              e.NewEntity.RecoOperations = new List<OperationRecognition>();
                                                              e.NewEntity.RecoTargets = new List<TargetRecognition>();
                                                              e.NewEntity.RecoAnimalCategories = new List<AnimalCategoryRecognition>();
                                                              e.NewEntity.RecoFarmLabors = new List<FarmLaborRecognition>();
                                                              // Last of the seventeen assignments; every entity
                                                              // member read by a getter below has been given a
                                                              // non-null list by this point.
                                                              e.NewEntity.RecoEquipments = new List<EquipmentRecognition>();
                                                          };
        }

        /// <summary>
        /// Getters have no setter, so the view never replaces a list itself; each one returns
        /// whatever GetValue yields for its descriptor.
        /// </summary>
        public ListView<JuridicalStatusRecognitionView> RecoJuridicalStatus
        {
            // The type argument ListView<JuridicalStatusRecognitionView> repeats the descriptor's
            // element view type; each getter below follows this same pattern and the two must be
            // kept in step.
            get { return GetValue<ListView<JuridicalStatusRecognitionView>>(RecoJuridicalStatusProperty); }
        }

        public ListView<FarmLaborKindRecognitionView> RecoFarmLaborKind
        {
            get { return GetValue<ListView<FarmLaborKindRecognitionView>>(RecoFarmLaborKindProperty); }
        }

        public ListView<CropRecognitionView> RecoCrops
        {
            get { return GetValue<ListView<CropRecognitionView>>(RecoCropsProperty); }
        }

        public ListView<DestructionModeRecognitionView> RecoDestructionModes
        {
            get { return GetValue<ListView<DestructionModeRecognitionView>>(RecoDestructionModesProperty); }
        }

        public ListView<ResidueRecognitionView> RecoResidues
        {
            get { return GetValue<ListView<ResidueRecognitionView>>(RecoResiduesProperty); }
        }

        public ListView<UnitRecognitionView> RecoUnits
        {
            get { return GetValue<ListView<UnitRecognitionView>>(RecoUnitsProperty); }
        }

        /// <summary>
        /// Plot recognitions sit in the same entity as every other kind, so they are created,
        /// filled and read through this one view alongside the rest.
        /// </summary>
        public ListView<PlotRecognitionView> RecoPlots
        {
            get { return GetValue<ListView<PlotRecognitionView>>(RecoPlotsProperty); }
        }

        public ListView<LaboratoryRecognitionView> RecoLaboratories
        {
            get { return GetValue<ListView<LaboratoryRecognitionView>>(RecoLaboratoriesProperty); }
        }

        /// <summary>
        /// Returns the same ListView type as RecoSuppliers just below; reading the wrong descriptor
        /// here would compile without error, so the property-to-descriptor pairing needs care when
        /// editing.
        /// </summary>
        public ListView<ExternalThirdRecognitionView> RecoExternalThirds
        {
            get { return GetValue<ListView<ExternalThirdRecognitionView>>(RecoExternalThirdsProperty); }
        }

        /// <summary>
        /// Bound to RecoSuppliersProperty, not RecoExternalThirdsProperty, even though both yield
        /// ListView&lt;ExternalThirdRecognitionView&gt;.
        /// </summary>
        public ListView<ExternalThirdRecognitionView> RecoSuppliers
        {
            get { return GetValue<ListView<ExternalThirdRecognitionView>>(RecoSuppliersProperty); }
        }

        public ListView<FarmingKindRecognitionView> RecoFarmingKinds
        {
            get { return GetValue<ListView<FarmingKindRecognitionView>>(RecoFarmingKindsProperty); }
        }

        /// <summary>
        /// Reads RecoSuppliesProperty, the SupplyRecognition list, not the similarly named
        /// RecoSuppliers list.
        /// </summary>
        public ListView<SupplyRecognitionView> RecoSupplies
        {
            get { return GetValue<ListView<SupplyRecognitionView>>(RecoSuppliesProperty); }
        }

        public ListView<OperationRecognitionView> RecoOperations
        {
            get { return GetValue<ListView<OperationRecognitionView>>(RecoOperationsProperty); }
        }

        public ListView<TargetRecognitionView> RecoTargets
        {
            get { return GetValue<ListView<TargetRecognitionView>>(RecoTargetsProperty); }
        }

        public ListView<AnimalCategoryRecognitionView> RecoAnimalCategories
        {
            get { return GetValue<ListView<AnimalCategoryRecognitionView>>(RecoAnimalCategoriesProperty); }
        }

        public ListView<FarmLaborRecognitionView> RecoFarmLabors
        {
            get { return GetValue<ListView<FarmLaborRecognitionView>>(RecoFarmLaborsProperty); }
        }

        /// <summary>
        /// Last of the seventeen lists; adding a new kind takes a descriptor field above, a default
        /// assignment in the static constructor and a getter shaped like this one.
        /// </summary>
        public ListView<EquipmentRecognitionView> RecoEquipments
        {
            get { return GetValue<ListView<EquipmentRecognitionView>>(RecoEquipmentsProperty); }
        }
    }
}
