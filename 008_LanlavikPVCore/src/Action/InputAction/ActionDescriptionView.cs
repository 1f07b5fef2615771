using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Text;
using System.Globalization;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Source;
using Lanlavik.PV.Core.Third;


namespace Lanlavik.PV.Core.Action.InputAction
{
	public class ActionDescriptionView : EntityViewBase<ActionDescription>, IActionDependencyInfo
	{

		#region Property Descriptors

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<ActionDescription, ActionDescriptionView> ActionDescriptionViewInstance;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, int?> ActionStatusIdProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, Guid?> MotivationIdProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, Guid> HarvestYearIdProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, Guid> OperationIdProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, int?> ActionOrderProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, DateTime?> StartingDateProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, DateTime?> EndingDateProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, int?> DurationProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, string> CommentProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, string> MotivationCommentProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, int?> SupportKindIdProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, string> SupportKindResourceIdProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, Guid> FarmGroupIdProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, decimal?> DrenchVolumeProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, decimal?> DrenchVolumeByHaProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, Guid?> BurryingModeIdProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, Guid?> BurryingDelayIdProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, int?> EfficiencyIdProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, int?> StartTimeProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, int?> FinishTimeProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, short?> IsBellatroPrecoProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, Guid?> AgronomistThirdIdProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, string> AgronomicJustificationProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, short?> SourceIdProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, DateTime?> LastModificationDateProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, Guid> OriginIdProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, ActionOrigins> LastUserModificationOriginProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, Guid?> LastUserModificationUserIdProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, DateTime?> LastUserModificationUTCDateProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, bool?> IsDiagPhytoExcludedProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, DateTime?> DiagPhytoExcludedDateProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, Guid?> DiagPhytoExcludedUserIdProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, short?> IsVisibleProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, Guid?> AdviceIdProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityListPrimitiveProperty<ActionDescription, ActionDescriptionView, Guid> InitialPlotsIdsProperty;
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDescription, ActionDescriptionView, decimal?> InitialTotalWorkedSurfaceProperty;

		#endregion Property Descriptors

		#region Properties

		public bool IsDrenchVolumeDisplayed
		{
			get
			{
				var result = false;
				if (!OperationId.IsNullOrEmpty())
				{
					var operation = Module.InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).GetEntity(OperationId);
					if (operation != null)
					{
						result = operation.DisplayDrenchVolume == (short)DisplayDrenchVolumes.Displayed;
					}
				}

				return result;
			}
		}

		#region SupplyDrenchOverrideRightType

		[DependOn("OperationId")]
		[DependOn("ActionStatusId")]
		public RightType SupplyDrenchOverrideRightType
		{
			get
			{
				if (ActionRule.IsActionAdvised(ActionStatusId.Value) == false)
				{
					LookupOperation operation = null;

					if (!OperationId.IsNullOrEmpty())
					{
						operation = Module.InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).GetEntity(OperationId);
					}
					if (operation != null && operation.DisplayDrenchVolume == (short)DisplayDrenchVolumes.Displayed)
					{
						// editable :
						return RightType.Update;
					}
				}

				// readonly :
				return RightType.View;
			}
		}

		#endregion SupplyDrenchOverrideRightType

		#region BellatroPrecoOverrideRightType

		private bool _changeIsBellatroPreco;

		[DependOn("IsBellatroPreco")]
		public RightType BellatroPrecoOverrideRightType
		{
			get
			{
				if (IsBellatroPreco == 1)
				{
					return RightType.Update;
				}

				return RightType.View;
			}
		}

		#endregion BellatroPrecoOverrideRightType

		#region AgronomicJustificationRightType

		[DependOn("AgronomistThirdId")]
		public RightType AgronomicJustificationRightType
		{
			get
			{
				if (!AgronomistThirdId.IsNullOrEmpty())
				{
					return RightType.Update;
				}

				return RightType.Required;
			}
		}

		#endregion AgronomicJustificationRightType

		#region ChangeIsBellatroPreco

		public bool ChangeIsBellatroPreco
		{
			get
			{
				return _changeIsBellatroPreco;
			}
			set
			{
				if (IsBellatroPreco == 1 && value)
				{
					_changeIsBellatroPreco = true;
				}
				else
				{
					_changeIsBellatroPreco = false;
				}
			}
		}

		#endregion ChangeIsBellatroPreco

		#region NeedCalculateDrenchVolume

		public bool NeedCalculateDrenchVolume { get; set; }

		#endregion

		#region EndingDateInParcels

		[DependOn("StartingDate")]
		public DateTime? EndingDateInParcels
		{
			get
			{
				if (this.StartingDate == this.EndingDate)
				{
					return null;
				}
				return this.EndingDate;
			}
		}

		#endregion

		#region StartCompleteDateTime

		[DependOn("StartingDate")]
		[DependOn("StartTime")]
		public DateTime? StartCompleteDateTime
		{
			get
			{
				DateTime? result = null;

				if (this.StartingDate != null)
				{
					result = new DateTime(
						this.StartingDate.Value.Year,
						this.StartingDate.Value.Month,
						this.StartingDate.Value.Day,
						StartTime != null ? (StartTime.Value / 60) : 0,
						StartTime != null ? (StartTime.Value % 60) : 0, 0);
				}

				return result;
			}
		}

		#endregion

		#region ReadOnlyOperationId

		public Guid ReadOnlyOperationId
		{
			get
			{
				return this.OperationId;
			}
		}

		#endregion

		#region ReadOnlyStartingDate

		[DependOn("StartingDate")]
		public DateTime? ReadOnlyStartingDate
		{
			get
			{
				return this.StartingDate;
			}
		}

		#endregion

		#region ReadOnlyEndingDate

		[DependOn("EndingDate")]
		public DateTime? ReadOnlyEndingDate
		{
			get
			{
				return this.EndingDate;
			}
		}

		#endregion

		#region ReadOnlyDuration

		[DependOn("Duration")]
		public int ReadOnlyDuration
		{
			get
			{
				if (Duration.HasValue)
				{
					return Duration.Value;
				}
				return 0;
			}
		}

		#endregion

		#region ReadOnlyActionStatusId

		[DependOn("ActionStatusId")]
		public int ReadOnlyActionStatusId
		{
			get
			{
				return ActionStatusId.Value;
			}
		}

		#endregion

		#region CurrentActionStatus

		/// <summary>
		/// Indicates the current adviced status of the action
		/// </summary>
		public ActionStatuses CurrentActionStatus
		{
			get
			{
				return EnumHelperPV.EnumValueOf<ActionStatuses>(ActionStatusId.ToString());
			}
		}

		#endregion CurrentActionStatus

		#region YearId

		public int YearId
		{
			get
			{
				var yearDescription = this.Module.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(HarvestYearId);
				if (yearDescription == null)
				{
					return 0;
				}

				return yearDescription.YearId;
			}
		}

		#endregion

		#region SourceName

		public string SourceName
		{
			get
			{
				return this.SourceId != null ? this.Module.InstanceFor<LookupSourceDataProvider>(LookupSourceDataProvider.ContextDescription).GetEntity(this.SourceId.Value)?.Name : string.Empty;
			}
		}

		#endregion

		#endregion

		#region Constructors

		public ActionDescriptionView()
		{
			DrenchVolumeProperty.Changed += DrenchVolumeProperty_Changed;
			DrenchVolumeByHaProperty.Changed += DrenchVolumeByHaProperty_Changed;

			this.NeedCalculateDrenchVolume = true;
		}

		static ActionDescriptionView()
		{
			ActionDescriptionViewInstance = new EntityInstanceProperty<ActionDescription, ActionDescriptionView>();
			ActionStatusIdProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, int?>("ActionStatusId");
			MotivationIdProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, Guid?>("MotivationId");
			HarvestYearIdProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, Guid>("HarvestYearId");
			OperationIdProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, Guid>("OperationId");
			ActionOrderProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, int?>("ActionOrder");
			StartingDateProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, DateTime?>("StartingDate");
			EndingDateProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, DateTime?>("EndingDate");
			DurationProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, int?>("Duration");
			CommentProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, string>("Comment");
			MotivationCommentProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, string>("MotivationComment");
			SupportKindIdProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, int?>("SupportKindId");
			SupportKindResourceIdProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, string>("SupportKindResourceId");
			FarmGroupIdProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, Guid>("FarmGroupId");
			DrenchVolumeProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, decimal?>("DrenchVolume");
			DrenchVolumeByHaProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, decimal?>("DrenchVolumeByHa");
			BurryingModeIdProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, Guid?>("BurryingModeId");
			BurryingDelayIdProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, Guid?>("BurryingDelayId");
			EfficiencyIdProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, int?>("EfficiencyId");
			StartTimeProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, int?>("StartTime");
			FinishTimeProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, int?>("FinishTime");
			IsBellatroPrecoProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, short?>("IsBellatroPreco");
			AgronomistThirdIdProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, Guid?>("AgronomistThirdId");
			AgronomicJustificationProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, string>("AgronomicJustification");
			SourceIdProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, short?>("SourceId");
			LastModificationDateProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, DateTime?>("LastModificationDate");
			OriginIdProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, Guid>("OriginId");
			LastUserModificationOriginProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, ActionOrigins>("LastUserModificationOrigin");
			LastUserModificationUserIdProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, Guid?>("LastUserModificationUserId");
			LastUserModificationUTCDateProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, DateTime?>("LastUserModificationUTCDate");
			IsDiagPhytoExcludedProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, bool?>("IsDiagPhytoExcluded");
			DiagPhytoExcludedDateProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, DateTime?>("DiagPhytoExcludedDate");
			DiagPhytoExcludedUserIdProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, Guid?>("DiagPhytoExcludedUserId");
			IsVisibleProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, short?>("IsVisible");
			AdviceIdProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, Guid?>("AdviceId");
			InitialPlotsIdsProperty = new EntityListPrimitiveProperty<ActionDescription, ActionDescriptionView, Guid>("InitialPlotsIds");
			InitialTotalWorkedSurfaceProperty = new EntityValueProperty<ActionDescription, ActionDescriptionView, decimal?>("InitialTotalWorkedSurface");

			DrenchVolumeProperty.MinValue = 0;
			DrenchVolumeByHaProperty.MinValue = 0;
		}

		#endregion Constructors

		#region Event Handling

		private void DrenchVolumeByHaProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionDescription, ActionDescriptionView, decimal?> e)
		{
			ActionView actionView = this.GetActionView();

			if (!ReferenceEquals(e.EntityView, this) || actionView == null)
			{
				return;
			}

			var isEditing = actionView.IsEditing;

			if (isEditing == false)
			{
				actionView.BeginEdit();
			}

			if (!actionView.ActionDescription.IsEditing)
			{
				this.SetValueWithoutEdit(DrenchVolumeProperty, e.CurrentValue * actionView.TotalWorkedSurface);
			}
			else
			{
				actionView.ActionDescription.DrenchVolume = e.CurrentValue * actionView.TotalWorkedSurface;
			}

			// Update DrenchVolume of action supplies

			if (actionView.ActionSupplies.IsNullOrEmpty())
			{
				if (isEditing == false)
				{
					actionView.EndEdit();
				}

				return;
			}

			foreach (ActionSupplyView actionSupplyView in actionView.ActionSupplies)
			{
				if (actionSupplyView.TotalActionRatio == 0)
				{
					if (!actionSupplyView.IsEditing)
					{
						actionSupplyView.BeginEdit();
					}

					decimal? newValue = actionSupplyView.GetTotalActionRatio(actionSupplyView);
					actionSupplyView.TotalActionRatio = newValue.GetValueOrDefault();
					if (newValue == null)
					{
						actionView.ThrowDrenchVolumeRequiredError();
					}
				}
				if (actionView.ActionDescription.DrenchVolume > 0 && e.OldValue == 0)
				{
					actionSupplyView.UpdateDrenchRatioBySurfaceRatio();
				}
				else if (actionView.ActionDescription.DrenchVolume > 0 && e.OldValue > 0)
				{
					actionSupplyView.UpdateSuppliesByDrenchByHa(false);
				}
				else if (actionView.ActionDescription.DrenchVolume == 0)
				{
					actionSupplyView.ClearSupplyDrenchRatio();
				}
			}
			if (isEditing == false)
			{
				actionView.EndEdit();
			}

			this.CheckBusinessResult(this.GetCurrentBusinessResult());
		}

		private void DrenchVolumeProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionDescription, ActionDescriptionView, decimal?> e)
		{
			//DrenchVolumeByHa=DrenchVolume/Surface
			if (ReferenceEquals(e.EntityView, this))
				CalculateDrenchVolumeByHa();
		}

		public void CalculateDrenchVolumeByHa()
		{
			ActionView actionView = this.GetActionView();

			if (actionView == null)
			{
				return;
			}
			if (actionView.ActionDescription.DrenchVolume.GetValueOrDefault() != 0 && actionView.TotalWorkedSurface != 0)
			{
				if (!actionView.ActionDescription.IsEditing)
				{
					this.SetValueWithoutEdit(DrenchVolumeByHaProperty, actionView.ActionDescription.DrenchVolume.Value / actionView.TotalWorkedSurface);
				}
				else
				{
					actionView.ActionDescription.DrenchVolumeByHa = actionView.ActionDescription.DrenchVolume.Value / actionView.TotalWorkedSurface;
				}
			}
			else
			{
				if (!actionView.ActionDescription.IsEditing)
				{
					this.SetValueWithoutEdit(DrenchVolumeByHaProperty, 0M);
				}
				else
				{
					actionView.ActionDescription.DrenchVolumeByHa = 0M;
				}
			}
		}

		#endregion Event Handling

		#region Methods

		/// <summary>
		/// Updates the action description drench volume if drench is supply yield kept
		/// </summary>
		public void UpdateActionDrench(ActionSettings actionSettings)
		{
			this.UpdateActionDrench(actionSettings.ActionDomainSettings.IsSupplyYieldKept);
		}

		public void UpdateActionDrench(short isSupplyYieldKept)
		{
			ActionView actionView = this.GetActionView();
			if (isSupplyYieldKept == (short)1)
			{
				if (actionView.IsAdding)
				{
					if (actionView.ActionDescription.DrenchVolumeByHa != null)
					{
						actionView.ActionDescription.DrenchVolume = actionView.ActionDescription.DrenchVolumeByHa * actionView.TotalWorkedSurface;
					}
				}

				if (actionView.TotalWorkedSurface > 0 && DrenchVolume != null)
				{
					if (!actionView.ActionDescription.IsEditing)
					{
						this.SetValueWithoutEdit(DrenchVolumeByHaProperty, this.DrenchVolume.Value / actionView.TotalWorkedSurface);
					}
					else
					{
						actionView.ActionDescription.DrenchVolumeByHa = this.DrenchVolume.Value / actionView.TotalWorkedSurface;
					}
				}
			}
			else
			{
				if (actionView.TotalWorkedSurface > 0 && DrenchVolume != null && DrenchVolume.Value != 0 && (DrenchVolumeByHa == null || DrenchVolumeByHa.Value == 0))
				{
					if (!actionView.ActionDescription.IsEditing)
					{
						this.SetValueWithoutEdit(DrenchVolumeByHaProperty, this.DrenchVolume.Value / actionView.TotalWorkedSurface);
					}
					else
					{
						actionView.ActionDescription.DrenchVolumeByHa = this.DrenchVolume.Value / actionView.TotalWorkedSurface;
					}
				}
				else if (actionView.TotalWorkedSurface > 0 && DrenchVolumeByHa > 0)
				{
					if (!actionView.ActionDescription.IsEditing)
					{
						this.SetValueWithoutEdit(DrenchVolumeProperty, this.DrenchVolumeByHa * actionView.TotalWorkedSurface);
					}
					else
					{
						actionView.ActionDescription.DrenchVolume = this.DrenchVolumeByHa * actionView.TotalWorkedSurface;
					}
				}
				else
				{
					if (!actionView.ActionDescription.IsEditing)
					{
						this.SetValueWithoutEdit(DrenchVolumeByHaProperty, 0M);
					}
					else
					{
						actionView.ActionDescription.DrenchVolumeByHa = 0M;
					}
				}
			}
			this.NeedCalculateDrenchVolume = false;
		}

		/// <summary>
		/// Get ActionView
		/// </summary>
		public ActionView GetActionView()
		{
			IActionDependencyInfo parentView = this.ParentView as IActionDependencyInfo;

			if (parentView != null)
			{
				return parentView.GetActionView();
			}

			return null;
		}

		/// <summary>
		/// Get ActionPlotView
		/// </summary>
		public ActionPlotView GetActionPlotView(Guid supportId)
		{
			IActionDependencyInfo parentView = this.ParentView as IActionDependencyInfo;

			if (parentView != null)
			{
				return parentView.GetActionPlotView(supportId);
			}

			return null;
		}

		#endregion Methods

		#region LastUserModificationName

		[DependOn("LastUserModificationUserId")]
		public string LastUserModificationName
		{
			get
			{
				return GetLastUserModificationName(this.Module, this.LastUserModificationOrigin, this.LastUserModificationUserId);
			}
		}

		#endregion

		#region DiagPhytoExcludedUser

		[DependOn("DiagPhytoExcludedUserId")]
		public string DiagPhytoExcludedUser
		{
			get
			{
				return GetUserName(this.Module, this.DiagPhytoExcludedUserId);
			}
		}

		#endregion

		#region DurationForExcel

		/// <summary>
		/// Formatted Duration for excel
		/// </summary>
		[DependOn("Duration")]
		public string DurationForExcel
		{
			get
			{
				if (this.Duration.HasValue)
				{
					int min = this.Duration.Value % 60;
					int hour = (this.Duration.Value - min) / 60;

					return string.Format("{0:#00}:{1:00}:00", hour, min);
				}
				return "00:00:00";
			}
		}

		#endregion

		#region Static Helpers

		/// <summary>
		/// Gets the last user modification name
		/// </summary>
		public static string GetLastUserModificationName(IObjectProvider module, ActionOrigins cause, Guid? userId)
		{
			switch (cause)
			{
				case ActionOrigins.User:
					return GetUserName(module, userId);
				case ActionOrigins.AdviceModel:
				case ActionOrigins.Unknown:
					// AM et MSOL masqués
					return ApplicationResources.Instance.GetString(EnumHelperPV.ResourceValueOf(cause));
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Gets the user name
		/// </summary>
		public static string GetUserName(IObjectProvider module, Guid? userId)
		{
			if (module == null)
			{
				return null;
			}
			if (userId.IsNullOrEmpty())
			{
				return null;
			}

			var user = module.InstanceFor<UserDataProvider>(UserDataProvider.ContextDescription).GetEntity(userId.Value);
			if (user == null)
			{
				return null;
			}

			if (user.FirstName.IsNotNullOrEmpty() && user.LastName.IsNotNullOrEmpty())
			{
				return string.Format(
					CultureInfo.CurrentCulture,
					"{0} {1}", user.FirstName, user.LastName);
			}

			return user.Login;
		}

		#endregion Static Helpers

		#region Entity Properties

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? ActionStatusId
		{
			get { return GetValue<int?>(ActionStatusIdProperty); }
			set { SetValue<int?>(ActionStatusIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid? MotivationId
		{
			get { return GetValue<Guid?>(MotivationIdProperty); }
			set { SetValue<Guid?>(MotivationIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid HarvestYearId
		{
			get { return GetValue<Guid>(HarvestYearIdProperty); }
			set { SetValue<Guid>(HarvestYearIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid OperationId
		{
			get { return GetValue<Guid>(OperationIdProperty); }
			set { SetValue<Guid>(OperationIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? ActionOrder
		{
			get { return GetValue<int?>(ActionOrderProperty); }
			set { SetValue<int?>(ActionOrderProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public DateTime? StartingDate
		{
			get { return GetValue<DateTime?>(StartingDateProperty); }
			set { SetValue<DateTime?>(StartingDateProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public DateTime? EndingDate
		{
			get { return GetValue<DateTime?>(EndingDateProperty); }
			set { SetValue<DateTime?>(EndingDateProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? Duration
		{
			get { return GetValue<int?>(DurationProperty); }
			set { SetValue<int?>(DurationProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Comment
		{
			get { return GetValue<string>(CommentProperty); }
			set { SetValue<string>(CommentProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string MotivationComment
		{
			get { return GetValue<string>(MotivationCommentProperty); }
			set { SetValue<string>(MotivationCommentProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? SupportKindId
		{
			get { return GetValue<int?>(SupportKindIdProperty); }
			set { SetValue<int?>(SupportKindIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string SupportKindResourceId
		{
			get { return GetValue<string>(SupportKindResourceIdProperty); }
			set { SetValue<string>(SupportKindResourceIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid FarmGroupId
		{
			get { return GetValue<Guid>(FarmGroupIdProperty); }
			set { SetValue<Guid>(FarmGroupIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public decimal? DrenchVolume
		{
			get { return GetValue<decimal?>(DrenchVolumeProperty); }
			set { SetValue<decimal?>(DrenchVolumeProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public decimal? DrenchVolumeByHa
		{
			get { return GetValue<decimal?>(DrenchVolumeByHaProperty); }
			set { SetValue<decimal?>(DrenchVolumeByHaProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid? BurryingModeId
		{
			get { return GetValue<Guid?>(BurryingModeIdProperty); }
			set { SetValue<Guid?>(BurryingModeIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid? BurryingDelayId
		{
			get { return GetValue<Guid?>(BurryingDelayIdProperty); }
			set { SetValue<Guid?>(BurryingDelayIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? EfficiencyId
		{
			get { return GetValue<int?>(EfficiencyIdProperty); }
			set { SetValue<int?>(EfficiencyIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? StartTime
		{
			get { return GetValue<int?>(StartTimeProperty); }
			set { SetValue<int?>(StartTimeProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? FinishTime
		{
			get { return GetValue<int?>(FinishTimeProperty); }
			set { SetValue<int?>(FinishTimeProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public short? IsBellatroPreco
		{
			get { return GetValue<short?>(IsBellatroPrecoProperty); }
			set { SetValue<short?>(IsBellatroPrecoProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid? AgronomistThirdId
		{
			get { return GetValue<Guid?>(AgronomistThirdIdProperty); }
			set { SetValue<Guid?>(AgronomistThirdIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string AgronomicJustification
		{
			get { return GetValue<string>(AgronomicJustificationProperty); }
			set { SetValue<string>(AgronomicJustificationProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public short? SourceId
		{
			get { return GetValue<short?>(SourceIdProperty); }
			set { SetValue<short?>(SourceIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public DateTime? LastModificationDate
		{
			get { return GetValue<DateTime?>(LastModificationDateProperty); }
			set { SetValue<DateTime?>(LastModificationDateProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid OriginId
		{
			get { return GetValue<Guid>(OriginIdProperty); }
			set { SetValue<Guid>(OriginIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ActionOrigins LastUserModificationOrigin
		{
			get { return GetValue<ActionOrigins>(LastUserModificationOriginProperty); }
			set { SetValue<ActionOrigins>(LastUserModificationOriginProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid? LastUserModificationUserId
		{
			get { return GetValue<Guid?>(LastUserModificationUserIdProperty); }
			set { SetValue<Guid?>(LastUserModificationUserIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public DateTime? LastUserModificationUTCDate
		{
			get { return GetValue<DateTime?>(LastUserModificationUTCDateProperty); }
			set { SetValue<DateTime?>(LastUserModificationUTCDateProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? IsDiagPhytoExcluded
		{
			get { return GetValue<bool?>(IsDiagPhytoExcludedProperty); }
			set { SetValue<bool?>(IsDiagPhytoExcludedProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public DateTime? DiagPhytoExcludedDate
		{
			get { return GetValue<DateTime?>(DiagPhytoExcludedDateProperty); }
			set { SetValue<DateTime?>(DiagPhytoExcludedDateProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid? DiagPhytoExcludedUserId
		{
			get { return GetValue<Guid?>(DiagPhytoExcludedUserIdProperty); }
			set { SetValue<Guid?>(DiagPhytoExcludedUserIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public short? IsVisible
		{
			get { return GetValue<short?>(IsVisibleProperty); }
			set { SetValue<short?>(IsVisibleProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid? AdviceId
		{
			get { return GetValue<Guid?>(AdviceIdProperty); }
			set { SetValue<Guid?>(AdviceIdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public IList<Guid> InitialPlotsIds
		{
			get { return GetValue<IList<Guid>>(InitialPlotsIdsProperty); }
			set { SetValue<IList<Guid>>(InitialPlotsIdsProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public decimal? InitialTotalWorkedSurface
		{
			get { return GetValue<decimal?>(InitialTotalWorkedSurfaceProperty); }
			set { SetValue<decimal?>(InitialTotalWorkedSurfaceProperty, value); }
		}

		#endregion Entity Properties
    }
}
