using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.List.Operation;

namespace Lanlavik.PV.Core.Action.ActionBusinessFilter
{
	public class ActionFilterView : FilterBaseView<ActionFilter>
	{
		public ActionFilterView() {}
		
		#region Properties

		#region ActionFilterViewInstance

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<ActionFilter, ActionFilterView> ActionFilterViewInstance = new EntityInstanceProperty<ActionFilter, ActionFilterView>();

		#endregion

		#region LoadOnlyVisibleActions

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>> LoadOnlyVisibleActionsProperty = new EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>>("LoadOnlyVisibleActions");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Boolean> LoadOnlyVisibleActions
		{
			get
			{
				return GetValue<Nullable<Boolean>>(LoadOnlyVisibleActionsProperty);
			}
			set
			{
				SetValue<Nullable<Boolean>>(LoadOnlyVisibleActionsProperty, value);
			}
		}

		#endregion

		#region OperationIds

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid> OperationIdsProperty = new EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid>("OperationIds");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<Guid> OperationIds
		{
			get
			{
				return GetValue<IList<Guid>>(OperationIdsProperty);
			}
			set
			{
				SetValue<IList<Guid>>(OperationIdsProperty, value);
			}
		}

		#endregion

		#region CropIds

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid> CropIdsProperty = new EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid>("CropIds");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<Guid> CropIds
		{
			get
			{
				return GetValue<IList<Guid>>(CropIdsProperty);
			}
			set
			{
				SetValue<IList<Guid>>(CropIdsProperty, value);
			}
		}

		#endregion

		#region PlotIds

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid> PlotIdsProperty = new EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid>("PlotIds");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<Guid> PlotIds
		{
			get
			{
				return GetValue<IList<Guid>>(PlotIdsProperty);
			}
			set
			{
				SetValue<IList<Guid>>(PlotIdsProperty, value);
			}
		}

		#endregion

		#region GrowthStageIds

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid> GrowthStageIdsProperty = new EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid>("GrowthStageIds");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<Guid> GrowthStageIds
		{
			get
			{
				return GetValue<IList<Guid>>(GrowthStageIdsProperty);
			}
			set
			{
				SetValue<IList<Guid>>(GrowthStageIdsProperty, value);
			}
		}

		#endregion

		#region HarvestIds

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid> HarvestIdsProperty = new EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid>("HarvestIds");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<Guid> HarvestIds
		{
			get
			{
				return GetValue<IList<Guid>>(HarvestIdsProperty);
			}
			set
			{
				SetValue<IList<Guid>>(HarvestIdsProperty, value);
			}
		}

		#endregion

		#region SupplyIds

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid> SupplyIdsProperty = new EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid>("SupplyIds");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<Guid> SupplyIds
		{
			get
			{
				return GetValue<IList<Guid>>(SupplyIdsProperty);
			}
			set
			{
				SetValue<IList<Guid>>(SupplyIdsProperty, value);
			}
		}

		#endregion

		#region ThirdIds

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid> ThirdIdsProperty = new EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid>("ThirdIds");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<Guid> ThirdIds
		{
			get
			{
				return GetValue<IList<Guid>>(ThirdIdsProperty);
			}
			set
			{
				SetValue<IList<Guid>>(ThirdIdsProperty, value);
			}
		}

		#endregion

		#region EquipmentIds

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid> EquipmentIdsProperty = new EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid>("EquipmentIds");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<Guid> EquipmentIds
		{
			get
			{
				return GetValue<IList<Guid>>(EquipmentIdsProperty);
			}
			set
			{
				SetValue<IList<Guid>>(EquipmentIdsProperty, value);
			}
		}

		#endregion

		#region SourceIds

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Int16> SourceIdsProperty = new EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Int16>("SourceIds");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<Int16> SourceIds
		{
			get
			{
				return GetValue<IList<Int16>>(SourceIdsProperty);
			}
			set
			{
				SetValue<IList<Int16>>(SourceIdsProperty, value);
			}
		}

		#endregion

		#region ActionFilterSettings

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<ActionFilter, ActionFilterView, ActionFilterSettings, ActionFilterSettingsView> ActionFilterSettingsProperty = new EntityReferenceProperty<ActionFilter, ActionFilterView, ActionFilterSettings, ActionFilterSettingsView>("ActionFilterSettings");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ActionFilterSettingsView ActionFilterSettings
		{
			get
			{
				return GetValue<ActionFilterSettingsView>(ActionFilterSettingsProperty);
			}
		}

		#endregion

		#region SupplyCategories

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilter, ActionFilterView, SupplyCategories> SupplyCategoriesProperty = new EntityValueProperty<ActionFilter, ActionFilterView, SupplyCategories>("SupplyCategories");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public SupplyCategories SupplyCategories
		{
			get
			{
				return GetValue<SupplyCategories>(SupplyCategoriesProperty);
			}
			set
			{
				SetValue<SupplyCategories>(SupplyCategoriesProperty, value);
			}
		}

		#endregion

		#region OperationKinds

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilter, ActionFilterView, OperationKinds> OperationKindsProperty = new EntityValueProperty<ActionFilter, ActionFilterView, OperationKinds>("OperationKinds");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public OperationKinds OperationKinds
		{
			get
			{
				return GetValue<OperationKinds>(OperationKindsProperty);
			}
			set
			{
				SetValue<OperationKinds>(OperationKindsProperty, value);
			}
		}

		#endregion

		#region OnlyExistingUnClosedAdvisedLoaded

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>> OnlyExistingUnClosedAdvisedLoadedProperty = new EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>>("OnlyExistingUnClosedAdvisedLoaded");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Boolean> OnlyExistingUnClosedAdvisedLoaded
		{
			get
			{
				return GetValue<Nullable<Boolean>>(OnlyExistingUnClosedAdvisedLoadedProperty);
			}
			set
			{
				SetValue<Nullable<Boolean>>(OnlyExistingUnClosedAdvisedLoadedProperty, value);
			}
		}

		#endregion

		#region WithDiagnosisInfo

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>> WithDiagnosisInfoProperty = new EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>>("WithDiagnosisInfo");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Boolean> WithDiagnosisInfo
		{
			get
			{
				return GetValue<Nullable<Boolean>>(WithDiagnosisInfoProperty);
			}
			set
			{
				SetValue<Nullable<Boolean>>(WithDiagnosisInfoProperty, value);
			}
		}

		#endregion

		#region IsCompleteDelete

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>> IsCompleteDeleteProperty = new EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>>("IsCompleteDelete");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Boolean> IsCompleteDelete
		{
			get
			{
				return GetValue<Nullable<Boolean>>(IsCompleteDeleteProperty);
			}
			set
			{
				SetValue<Nullable<Boolean>>(IsCompleteDeleteProperty, value);
			}
		}

		#endregion

		#region ActionIds

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid> ActionIdsProperty = new EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid>("ActionIds");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<Guid> ActionIds
		{
			get
			{
				return GetValue<IList<Guid>>(ActionIdsProperty);
			}
			set
			{
				SetValue<IList<Guid>>(ActionIdsProperty, value);
			}
		}

		#endregion

		#region IsUpdating

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>> IsUpdatingProperty = new EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>>("IsUpdating");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Boolean> IsUpdating
		{
			get
			{
				return GetValue<Nullable<Boolean>>(IsUpdatingProperty);
			}
			set
			{
				SetValue<Nullable<Boolean>>(IsUpdatingProperty, value);
			}
		}

		#endregion

		#region SupportIds

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid> SupportIdsProperty = new EntityListPrimitiveProperty<ActionFilter, ActionFilterView, Guid>("SupportIds");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<Guid> SupportIds
		{
			get
			{
				return GetValue<IList<Guid>>(SupportIdsProperty);
			}
			set
			{
				SetValue<IList<Guid>>(SupportIdsProperty, value);
			}
		}

		#endregion

		#region CanDeleteAction

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>> CanDeleteActionProperty = new EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>>("CanDeleteAction");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Boolean> CanDeleteAction
		{
			get
			{
				return GetValue<Nullable<Boolean>>(CanDeleteActionProperty);
			}
			set
			{
				SetValue<Nullable<Boolean>>(CanDeleteActionProperty, value);
			}
		}

		#endregion

		#region ActionInfoLevel

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilter, ActionFilterView, ActionInfoLevels> ActionInfoLevelProperty = new EntityValueProperty<ActionFilter, ActionFilterView, ActionInfoLevels>("ActionInfoLevel");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ActionInfoLevels ActionInfoLevel
		{
			get
			{
				return GetValue<ActionInfoLevels>(ActionInfoLevelProperty);
			}
			set
			{
				SetValue<ActionInfoLevels>(ActionInfoLevelProperty, value);
			}
		}

		#endregion

		#region ActionDeleteMode

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilter, ActionFilterView, ActionDeleteMode> ActionDeleteModeProperty = new EntityValueProperty<ActionFilter, ActionFilterView, ActionDeleteMode>("ActionDeleteMode");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ActionDeleteMode ActionDeleteMode
		{
			get
			{
				return GetValue<ActionDeleteMode>(ActionDeleteModeProperty);
			}
			set
			{
				SetValue<ActionDeleteMode>(ActionDeleteModeProperty, value);
			}
		}

		#endregion

		#region AddSupplyOrder

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>> AddSupplyOrderProperty = new EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>>("AddSupplyOrder");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Boolean> AddSupplyOrder
		{
			get
			{
				return GetValue<Nullable<Boolean>>(AddSupplyOrderProperty);
			}
			set
			{
				SetValue<Nullable<Boolean>>(AddSupplyOrderProperty, value);
			}
		}

		#endregion

		#region IsActionTimeExcluded

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>> IsActionTimeExcludedProperty = new EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>>("IsActionTimeExcluded");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Boolean> IsActionTimeExcluded
		{
			get
			{
				return GetValue<Nullable<Boolean>>(IsActionTimeExcludedProperty);
			}
			set
			{
				SetValue<Nullable<Boolean>>(IsActionTimeExcludedProperty, value);
			}
		}

		#endregion

		#region NoInvalidation

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>> NoInvalidationProperty = new EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>>("NoInvalidation");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Boolean> NoInvalidation
		{
			get
			{
				return GetValue<Nullable<Boolean>>(NoInvalidationProperty);
			}
			set
			{
				SetValue<Nullable<Boolean>>(NoInvalidationProperty, value);
			}
		}

		#endregion

		#region IsLaunchImport

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>> IsLaunchImportProperty = new EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>>("IsLaunchImport");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Boolean> IsLaunchImport
		{
			get
			{
				return GetValue<Nullable<Boolean>>(IsLaunchImportProperty);
			}
			set
			{
				SetValue<Nullable<Boolean>>(IsLaunchImportProperty, value);
			}
		}

		#endregion

		#region IsCalcActionsDisabled

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>> IsCalcActionsDisabledProperty = new EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>>("IsCalcActionsDisabled");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Boolean> IsCalcActionsDisabled
		{
			get
			{
				return GetValue<Nullable<Boolean>>(IsCalcActionsDisabledProperty);
			}
			set
			{
				SetValue<Nullable<Boolean>>(IsCalcActionsDisabledProperty, value);
			}
		}

		#endregion

		#region HasFertiActionsRight

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>> HasFertiActionsRightProperty = new EntityValueProperty<ActionFilter, ActionFilterView, Nullable<Boolean>>("HasFertiActionsRight");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<Boolean> HasFertiActionsRight
		{
			get
			{
				return GetValue<Nullable<Boolean>>(HasFertiActionsRightProperty);
			}
			set
			{
				SetValue<Nullable<Boolean>>(HasFertiActionsRightProperty, value);
			}
		}

		#endregion

		#endregion
	}
}
