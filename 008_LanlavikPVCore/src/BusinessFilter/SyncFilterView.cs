/*
 * Exposes a SyncFilter entity as a view whose typed properties keep their values in the
 * EntityViewBase base class instead of in fields of their own. Each property is paired with a
 * static readonly descriptor that carries a name string and a value type. The getter passes that
 * descriptor to base.GetValue and the setter passes it to base.SetValue, so the descriptor is the
 * only link between a property and its stored value. The descriptors are static and shared by all
 * instances, while each instance keeps its own values in the base store. The values are nullable
 * boolean switches, enum levels, one single Guid and several Guid lists. No property is computed
 * from another or updates another, so callers must set related values, such as a list and its Have
 * flag, themselves.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Action.Support;

namespace Lanlavik.PV.Core.BusinessFilter
{
    //Generated class

    //##CRUD_GENERATION_START

    public class SyncFilterView : EntityViewBase<SyncFilter>
    {
    #region Static fields
        /// <summary>
        /// Unlike every other descriptor here, this one is built with no name string and is typed
        /// only by the entity and view pair. No accessor in this class reads or writes it.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<SyncFilter, SyncFilterView> SyncFilterViewInstance = new EntityInstanceProperty<SyncFilter, SyncFilterView>();

        /// <summary>
        /// The string given to each named descriptor matches the C# property that uses it, and the
        /// type argument matches that property's type. When renaming or retyping a property, change
        /// its descriptor in the same edit so the name, the type and the accessor stay matched.
        /// Nullable&lt;bool&gt; gives three states here: true, false, and null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>> OnlyVisibleInListProperty = new EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>>("OnlyVisibleInList");

        /// <summary>
        /// List values use EntityListPrimitiveProperty with Guid as the element type, while the
        /// matching accessor is typed IList&lt;Guid&gt;. The same pairing is kept for every list
        /// property in the class: FarmGroupIds, CompanyIds, HarvestYearIds, CompanyLaborIds,
        /// ThirdUserIds and IdsToLoad.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<SyncFilter, SyncFilterView, System.Guid> FarmGroupIdsProperty = new EntityListPrimitiveProperty<SyncFilter, SyncFilterView, System.Guid>("FarmGroupIds");

        /// <summary>
        /// Enum-typed values such as ThirdKinds are declared without Nullable, so their accessors
        /// can't return null. Unlike the boolean switches, no separate unset state can be seen
        /// through this property.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, ThirdKinds> ThirdKindsProperty = new EntityValueProperty<SyncFilter, SyncFilterView, ThirdKinds>("ThirdKinds");

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<SyncFilter, SyncFilterView, System.Guid> CompanyIdsProperty = new EntityListPrimitiveProperty<SyncFilter, SyncFilterView, System.Guid>("CompanyIds");

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<SyncFilter, SyncFilterView, System.Guid> HarvestYearIdsProperty = new EntityListPrimitiveProperty<SyncFilter, SyncFilterView, System.Guid>("HarvestYearIds");

        /// <summary>
        /// This is the only single, non-nullable Guid among the values; the other Guid values are
        /// lists. HaveLastHarvestYearIdProperty below is a separate stored value and is not derived
        /// from this one.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, System.Guid> LastHarvestYearIdProperty = new EntityValueProperty<SyncFilter, SyncFilterView, System.Guid>("LastHarvestYearId");

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<SyncFilter, SyncFilterView, System.Guid> CompanyLaborIdsProperty = new EntityListPrimitiveProperty<SyncFilter, SyncFilterView, System.Guid>("CompanyLaborIds");

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<SyncFilter, SyncFilterView, System.Guid> ThirdUserIdsProperty = new EntityListPrimitiveProperty<SyncFilter, SyncFilterView, System.Guid>("ThirdUserIds");

        /// <summary>
        /// ActionStatuses and the InfoLevels enums that follow come from the namespaces imported at
        /// the top of the file. Removing one of those using directives would leave its descriptor
        /// and accessor without a type.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, ActionStatuses> ActionStatusesProperty = new EntityValueProperty<SyncFilter, SyncFilterView, ActionStatuses>("ActionStatuses");

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>> LoadTraceProperty = new EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>>("LoadTrace");

        /// <summary>
        /// IdsToLoad is stored separately from HaveIdsToLoad. Assigning a list here leaves that
        /// flag exactly as it was.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListPrimitiveProperty<SyncFilter, SyncFilterView, System.Guid> IdsToLoadProperty = new EntityListPrimitiveProperty<SyncFilter, SyncFilterView, System.Guid>("IdsToLoad");

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>> LoadAspectProperty = new EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>>("LoadAspect");

        /// <summary>
        /// Each InfoLevels descriptor stores one enum value per instance. The equipment, plot,
        /// company labor, action and supply entry levels are independent of each other and of the
        /// Load switches.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, EquipmentInfoLevels> EquipmentInfoLevelsProperty = new EntityValueProperty<SyncFilter, SyncFilterView, EquipmentInfoLevels>("EquipmentInfoLevels");

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, PlotInfoLevels> PlotInfoLevelsProperty = new EntityValueProperty<SyncFilter, SyncFilterView, PlotInfoLevels>("PlotInfoLevels");

        /// <summary>
        /// LoadAddedEntities, LoadUpdatedEntities and LoadDeletedEntities are three separate
        /// nullable switches with no combined value. Setting one never changes the other two.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>> LoadAddedEntitiesProperty = new EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>>("LoadAddedEntities");

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>> LoadUpdatedEntitiesProperty = new EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>>("LoadUpdatedEntities");

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>> LoadDeletedEntitiesProperty = new EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>>("LoadDeletedEntities");

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>> RecognizeReferentialAssociationProperty = new EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>>("RecognizeReferentialAssociation");

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>> LoadHarvestProperty = new EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>>("LoadHarvest");

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, CompanyLaborInfoLevels> CompanyLaborInfoLevelsProperty = new EntityValueProperty<SyncFilter, SyncFilterView, CompanyLaborInfoLevels>("CompanyLaborInfoLevels");

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, ActionInfoLevels> ActionInfoLevelsProperty = new EntityValueProperty<SyncFilter, SyncFilterView, ActionInfoLevels>("ActionInfoLevels");

        /// <summary>
        /// The name string here is the plural property name SupplyEntryInfoLevels, while the value
        /// type is the singular SupplyEntryInfoLevel. The string follows the property name, not the
        /// type name.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, SupplyEntryInfoLevel> SupplyEntryInfoLevelsProperty = new EntityValueProperty<SyncFilter, SyncFilterView, SupplyEntryInfoLevel>("SupplyEntryInfoLevels");

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>> IsActionTimeExcludedProperty = new EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>>("IsActionTimeExcluded");

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>> LoadOperationEquipmentsProperty = new EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>>("LoadOperationEquipments");

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>> LoadOperationThirdsProperty = new EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>>("LoadOperationThirds");

        /// <summary>
        /// As with SupplyEntryInfoLevels, the name string follows the property name
        /// OperationSupportKinds rather than the enum type SupportKinds.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, SupportKinds> OperationSupportKindsProperty = new EntityValueProperty<SyncFilter, SyncFilterView, SupportKinds>("OperationSupportKinds");

        /// <summary>
        /// The four Have descriptors from here to the end of the region each hold their own
        /// nullable boolean. None of them is checked against, or set from, the list or Guid it is
        /// named after.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>> HaveFarmGroupsProperty = new EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>>("HaveFarmGroups");

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>> HaveHarvestYearIdsProperty = new EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>>("HaveHarvestYearIds");

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>> HaveLastHarvestYearIdProperty = new EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>>("HaveLastHarvestYearId");

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>> HaveIdsToLoadProperty = new EntityValueProperty<SyncFilter, SyncFilterView, System.Nullable<bool>>("HaveIdsToLoad");
    #endregion

    #region Properties
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> OnlyVisibleInList
        {
            // Every getter passes its own static descriptor to base.GetValue, using the type
            // argument that descriptor was declared with. The value comes from this instance's
            // store in the base class.
            get { return base.GetValue<System.Nullable<bool>>(OnlyVisibleInListProperty);  } 
            // Every setter hands the value to base.SetValue unchanged. This class adds no null
            // check, range check or conversion before that call.
            set {  base.SetValue<System.Nullable<bool>>(OnlyVisibleInListProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<System.Guid> FarmGroupIds
        {
            // Reading a list before anything has been assigned returns whatever base.GetValue
            // yields for an unset value. Code that iterates FarmGroupIds should allow for null as
            // well as an empty list.
            get { return base.GetValue<System.Collections.Generic.IList<System.Guid>>(FarmGroupIdsProperty);  } 
            set {  base.SetValue<System.Collections.Generic.IList<System.Guid>>(FarmGroupIdsProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ThirdKinds ThirdKinds
        {
            get { return base.GetValue<ThirdKinds>(ThirdKindsProperty);  } 
            set {  base.SetValue<ThirdKinds>(ThirdKindsProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<System.Guid> CompanyIds
        {
            // CompanyIds is independent of CompanyLaborIds and ThirdUserIds. Filling one list
            // doesn't populate the others.
            get { return base.GetValue<System.Collections.Generic.IList<System.Guid>>(CompanyIdsProperty);  } 
            set {  base.SetValue<System.Collections.Generic.IList<System.Guid>>(CompanyIdsProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<System.Guid> HarvestYearIds
        {
            // HarvestYearIds holds any number of Guids, while LastHarvestYearId holds exactly one.
            // Setting the list leaves the single value and both Have flags unchanged.
            get { return base.GetValue<System.Collections.Generic.IList<System.Guid>>(HarvestYearIdsProperty);  } 
            set {  base.SetValue<System.Collections.Generic.IList<System.Guid>>(HarvestYearIdsProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid LastHarvestYearId
        {
            // The getter returns a plain Guid, so a caller can't tell from this property alone
            // whether a value was ever set. The separate HaveLastHarvestYearId flag exists
            // alongside it for that kind of state.
            get { return base.GetValue<System.Guid>(LastHarvestYearIdProperty);  } 
            set {  base.SetValue<System.Guid>(LastHarvestYearIdProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<System.Guid> CompanyLaborIds
        {
            get { return base.GetValue<System.Collections.Generic.IList<System.Guid>>(CompanyLaborIdsProperty);  } 
            set {  base.SetValue<System.Collections.Generic.IList<System.Guid>>(CompanyLaborIdsProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<System.Guid> ThirdUserIds
        {
            // ThirdUserIds is typed the same as the other Guid lists but has its own descriptor.
            // Two lists with equal contents are still stored apart.
            get { return base.GetValue<System.Collections.Generic.IList<System.Guid>>(ThirdUserIdsProperty);  } 
            set {  base.SetValue<System.Collections.Generic.IList<System.Guid>>(ThirdUserIdsProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ActionStatuses ActionStatuses
        {
            // Getting ActionStatuses returns the enum value stored for ActionStatusesProperty. The
            // property and its type share the name ActionStatuses, and the type is resolved
            // through the Lanlavik.PV.Common.Action import.
            get { return base.GetValue<ActionStatuses>(ActionStatusesProperty);  } 
            set {  base.SetValue<ActionStatuses>(ActionStatusesProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> LoadTrace
        {
            // A test such as LoadTrace == true treats null and false alike. For example, a view
            // whose LoadTrace was never set gives false for that comparison. Use HasValue when an
            // unset value must be told apart from an explicit false.
            get { return base.GetValue<System.Nullable<bool>>(LoadTraceProperty);  } 
            set {  base.SetValue<System.Nullable<bool>>(LoadTraceProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Collections.Generic.IList<System.Guid> IdsToLoad
        {
            // IdsToLoad is read through the same list descriptor pattern. A null result and an
            // empty list are different values for any caller that checks HaveIdsToLoad separately.
            get { return base.GetValue<System.Collections.Generic.IList<System.Guid>>(IdsToLoadProperty);  } 
            set {  base.SetValue<System.Collections.Generic.IList<System.Guid>>(IdsToLoadProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> LoadAspect
        {
            // LoadAspect is a nullable switch like LoadTrace. Its three states stay distinct only
            // if callers avoid collapsing null to false before storing.
            get { return base.GetValue<System.Nullable<bool>>(LoadAspectProperty);  } 
            set {  base.SetValue<System.Nullable<bool>>(LoadAspectProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public EquipmentInfoLevels EquipmentInfoLevels
        {
            get { return base.GetValue<EquipmentInfoLevels>(EquipmentInfoLevelsProperty);  } 
            set {  base.SetValue<EquipmentInfoLevels>(EquipmentInfoLevelsProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PlotInfoLevels PlotInfoLevels
        {
            get { return base.GetValue<PlotInfoLevels>(PlotInfoLevelsProperty);  } 
            set {  base.SetValue<PlotInfoLevels>(PlotInfoLevelsProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> LoadAddedEntities
        {
            // Reading LoadAddedEntities returns only its own stored switch. It doesn't combine
            // with LoadUpdatedEntities or LoadDeletedEntities to form a single mode.
            get { return base.GetValue<System.Nullable<bool>>(LoadAddedEntitiesProperty);  } 
            set {  base.SetValue<System.Nullable<bool>>(LoadAddedEntitiesProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> LoadUpdatedEntities
        {
            get { return base.GetValue<System.Nullable<bool>>(LoadUpdatedEntitiesProperty);  } 
            set {  base.SetValue<System.Nullable<bool>>(LoadUpdatedEntitiesProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> LoadDeletedEntities
        {
            get { return base.GetValue<System.Nullable<bool>>(LoadDeletedEntitiesProperty);  } 
            set {  base.SetValue<System.Nullable<bool>>(LoadDeletedEntitiesProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> RecognizeReferentialAssociation
        {
            // RecognizeReferentialAssociation is stored and returned like the other switches.
            // Nothing in this class reacts to its value.
            get { return base.GetValue<System.Nullable<bool>>(RecognizeReferentialAssociationProperty);  } 
            set {  base.SetValue<System.Nullable<bool>>(RecognizeReferentialAssociationProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> LoadHarvest
        {
            // LoadHarvest is independent of HarvestYearIds and LastHarvestYearId. Setting it true
            // doesn't fill or require either of them.
            get { return base.GetValue<System.Nullable<bool>>(LoadHarvestProperty);  } 
            set {  base.SetValue<System.Nullable<bool>>(LoadHarvestProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public CompanyLaborInfoLevels CompanyLaborInfoLevels
        {
            // Each InfoLevels getter returns the enum value stored for its descriptor. Changing
            // one level never resets another.
            get { return base.GetValue<CompanyLaborInfoLevels>(CompanyLaborInfoLevelsProperty);  } 
            set {  base.SetValue<CompanyLaborInfoLevels>(CompanyLaborInfoLevelsProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ActionInfoLevels ActionInfoLevels
        {
            get { return base.GetValue<ActionInfoLevels>(ActionInfoLevelsProperty);  } 
            set {  base.SetValue<ActionInfoLevels>(ActionInfoLevelsProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SupplyEntryInfoLevel SupplyEntryInfoLevels
        {
            // The getter and setter use SupplyEntryInfoLevel, matching the type argument of
            // SupplyEntryInfoLevelsProperty, even though the property name is plural.
            get { return base.GetValue<SupplyEntryInfoLevel>(SupplyEntryInfoLevelsProperty);  } 
            set {  base.SetValue<SupplyEntryInfoLevel>(SupplyEntryInfoLevelsProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsActionTimeExcluded
        {
            // For a view where IsActionTimeExcluded was never set,
            // IsActionTimeExcluded.GetValueOrDefault() returns false, the same as an explicit
            // false. Only HasValue separates the two.
            get { return base.GetValue<System.Nullable<bool>>(IsActionTimeExcludedProperty);  } 
            set {  base.SetValue<System.Nullable<bool>>(IsActionTimeExcludedProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> LoadOperationEquipments
        {
            // LoadOperationEquipments and LoadOperationThirds are stored as two independent
            // switches. Either can be true while the other is false or null.
            get { return base.GetValue<System.Nullable<bool>>(LoadOperationEquipmentsProperty);  } 
            set {  base.SetValue<System.Nullable<bool>>(LoadOperationEquipmentsProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> LoadOperationThirds
        {
            get { return base.GetValue<System.Nullable<bool>>(LoadOperationThirdsProperty);  } 
            set {  base.SetValue<System.Nullable<bool>>(LoadOperationThirdsProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SupportKinds OperationSupportKinds
        {
            // OperationSupportKinds reads and writes a SupportKinds value, imported from
            // Lanlavik.PV.Common.Action.Support, under the name OperationSupportKinds.
            get { return base.GetValue<SupportKinds>(OperationSupportKindsProperty);  } 
            set {  base.SetValue<SupportKinds>(OperationSupportKindsProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> HaveFarmGroups
        {
            // HaveFarmGroups is not computed from FarmGroupIds. For example, assigning
            // FarmGroupIds a list of two Guids leaves HaveFarmGroups at whatever it held before,
            // including null.
            get { return base.GetValue<System.Nullable<bool>>(HaveFarmGroupsProperty);  } 
            set {  base.SetValue<System.Nullable<bool>>(HaveFarmGroupsProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> HaveHarvestYearIds
        {
            // HaveHarvestYearIds likewise doesn't follow HarvestYearIds. Keep the flag and the
            // list consistent at the point where both are assigned.
            get { return base.GetValue<System.Nullable<bool>>(HaveHarvestYearIdsProperty);  } 
            set {  base.SetValue<System.Nullable<bool>>(HaveHarvestYearIdsProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> HaveLastHarvestYearId
        {
            // HaveLastHarvestYearId is the only stored companion to the non-nullable
            // LastHarvestYearId. Setting the Guid alone leaves this flag unchanged.
            get { return base.GetValue<System.Nullable<bool>>(HaveLastHarvestYearIdProperty);  } 
            set {  base.SetValue<System.Nullable<bool>>(HaveLastHarvestYearIdProperty, value);  } 
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> HaveIdsToLoad
        {
            // HaveIdsToLoad is set independently of IdsToLoad, so a caller can store true here
            // while IdsToLoad is null or empty.
            get { return base.GetValue<System.Nullable<bool>>(HaveIdsToLoadProperty);  } 
            set {  base.SetValue<System.Nullable<bool>>(HaveIdsToLoadProperty, value);  } 
        }
    #endregion

    #region Constructors
        /// <summary>
        /// The constructor only calls the base constructor and does no setup of its own. Until a
        /// setter runs, every property reports whatever the base store yields for an unset value.
        /// </summary>
        public SyncFilterView()
            : base()
        {
        }
    #endregion
    }

        //##CRUD_GENERATION_END

}
