#pragma warning disable
#region Usings
using System;
using System.Windows;
using System.Windows.Threading;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Xml.Serialization;
using System.Resources;
using Lanlavik.Reporting;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.ServiceModel;
using Lanlavik.Rights;
#endregion

namespace Lanlavik.PV.Core.Assistance.InputAssistanceAction
{
	public class LanlavikPhytoToUpdateView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Assistance.LanlavikPhytoToUpdate>
	{
		#region PropertyDescription instances		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Assistance.LanlavikPhytoToUpdate, LanlavikPhytoToUpdateView> LanlavikPhytoToUpdateViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Assistance.LanlavikPhytoToUpdate,LanlavikPhytoToUpdateView>();
				
		#region DomainPhytoIdProperty
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Assistance.LanlavikPhytoToUpdate, LanlavikPhytoToUpdateView, System.Nullable<System.Guid>> DomainPhytoIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Assistance.LanlavikPhytoToUpdate, LanlavikPhytoToUpdateView, System.Nullable<System.Guid>>("DomainPhytoId");
		
		/// <summary>
		/// Gets/sets the concerned DomainPhytoId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<System.Guid> DomainPhytoId
		{
			get { return GetValue<System.Nullable<System.Guid>>(DomainPhytoIdProperty); }
			set { SetValue<System.Nullable<System.Guid>>(DomainPhytoIdProperty, value); }
		}
		
		#endregion		
		#region DomainPhytoNameProperty
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Assistance.LanlavikPhytoToUpdate, LanlavikPhytoToUpdateView, string> DomainPhytoNameProperty = new EntityValueProperty<Lanlavik.PV.Common.Assistance.LanlavikPhytoToUpdate, LanlavikPhytoToUpdateView, string>("DomainPhytoName");
		
		/// <summary>
		/// Gets/sets the concerned DomainPhytoName
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string DomainPhytoName
		{
			get { return GetValue<string>(DomainPhytoNameProperty); }
			set { SetValue<string>(DomainPhytoNameProperty, value); }
		}
		
		#endregion		
		#region OldIdProperty
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Assistance.LanlavikPhytoToUpdate, LanlavikPhytoToUpdateView, System.Guid> OldIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Assistance.LanlavikPhytoToUpdate, LanlavikPhytoToUpdateView, System.Guid>("OldId");
		
		/// <summary>
		/// Gets/sets the concerned OldId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid OldId
		{
			get { return GetValue<System.Guid>(OldIdProperty); }
			set { SetValue<System.Guid>(OldIdProperty, value); }
		}
		
		#endregion		
		#region OldNameProperty
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Assistance.LanlavikPhytoToUpdate, LanlavikPhytoToUpdateView, string> OldNameProperty = new EntityValueProperty<Lanlavik.PV.Common.Assistance.LanlavikPhytoToUpdate, LanlavikPhytoToUpdateView, string>("OldName");
		
		/// <summary>
		/// Gets/sets the concerned OldName
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string OldName
		{
			get { return GetValue<string>(OldNameProperty); }
			set { SetValue<string>(OldNameProperty, value); }
		}
		
		#endregion		
		#region NewIdProperty
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Assistance.LanlavikPhytoToUpdate, LanlavikPhytoToUpdateView, System.Guid> NewIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Assistance.LanlavikPhytoToUpdate, LanlavikPhytoToUpdateView, System.Guid>("NewId");
		
		/// <summary>
		/// Gets/sets the concerned NewId
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid NewId
		{
			get { return GetValue<System.Guid>(NewIdProperty); }
			set { SetValue<System.Guid>(NewIdProperty, value); }
		}
		
		#endregion		
		#region NewNameProperty
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Assistance.LanlavikPhytoToUpdate, LanlavikPhytoToUpdateView, string> NewNameProperty = new EntityValueProperty<Lanlavik.PV.Common.Assistance.LanlavikPhytoToUpdate, LanlavikPhytoToUpdateView, string>("NewName");
		
		/// <summary>
		/// Gets/sets the concerned NewName
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string NewName
		{
			get { return GetValue<string>(NewNameProperty); }
			set { SetValue<string>(NewNameProperty, value); }
		}
		
		#endregion		
		#region IsCheckedProperty
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Assistance.LanlavikPhytoToUpdate, LanlavikPhytoToUpdateView, System.Nullable<bool>> IsCheckedProperty = new EntityValueProperty<Lanlavik.PV.Common.Assistance.LanlavikPhytoToUpdate, LanlavikPhytoToUpdateView, System.Nullable<bool>>("IsChecked");
		
		/// <summary>
		/// Gets/sets the concerned IsChecked
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<bool> IsChecked
		{
			get { return GetValue<System.Nullable<bool>>(IsCheckedProperty); }
			set { SetValue<System.Nullable<bool>>(IsCheckedProperty, value); }
		}
		
		#endregion		
		#endregion
	}
}

namespace Lanlavik.PV.Core.Assistance.InputAssistanceAction
{
	public class AssistanceActionDataView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Assistance.AssistanceActionData>
	{
		#region PropertyDescription instances
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData, AssistanceActionDataView> AssistanceActionDataViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData,AssistanceActionDataView>();

		
		#region AssistanceActionProperty
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData, AssistanceActionDataView, Lanlavik.PV.Common.Assistance.AssistanceAction> AssistanceActionProperty = new EntityValueProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData, AssistanceActionDataView, Lanlavik.PV.Common.Assistance.AssistanceAction>("AssistanceAction");
		
		/// <summary>
		/// Gets/sets the concerned AssistanceAction
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Common.Assistance.AssistanceAction AssistanceAction
		{
			get { return GetValue<Lanlavik.PV.Common.Assistance.AssistanceAction>(AssistanceActionProperty); }
			set { SetValue<Lanlavik.PV.Common.Assistance.AssistanceAction>(AssistanceActionProperty, value); }
		}
		
		#endregion		
		[Lanlavik.Data.DependOnAttribute("AssistanceAction")]
		public Lanlavik.Rights.RightType ValidActionRightType
		{
			get
			{				
			if (this.AssistanceAction != Lanlavik.PV.Common.Assistance.AssistanceAction.UpdateNonRecImportDriftDose)
			{					
				if (this.AssistanceAction != Lanlavik.PV.Common.Assistance.AssistanceAction.UpdateOldRefPhyto || Lanlavik.PV.Common.PVContextManager.CurrentConfigurationType == Lanlavik.ServiceModel.Configuration.ConfigurationType.Network)
				{
                    return Lanlavik.Rights.RightType.Active;
                }
			}
			return Lanlavik.Rights.RightType.Hidden;
			}
		}
		
		
		#region RenameUserProperty
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData, AssistanceActionDataView, Lanlavik.PV.Common.Assistance.RenameUser, RenameUserView> RenameUserProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData, AssistanceActionDataView, Lanlavik.PV.Common.Assistance.RenameUser, RenameUserView>("RenameUser");
		
		/// <summary>
		/// Gets the concerned RenameUser
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public RenameUserView RenameUser
		{
			get { return GetValue<RenameUserView>(RenameUserProperty); }
		}
		
		#endregion		
		#region RenameFarmGroupProperty
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData, AssistanceActionDataView, Lanlavik.PV.Common.Assistance.RenameFarmGroup, RenameFarmGroupView> RenameFarmGroupProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData, AssistanceActionDataView, Lanlavik.PV.Common.Assistance.RenameFarmGroup, RenameFarmGroupView>("RenameFarmGroup");
		
		/// <summary>
		/// Gets the concerned RenameFarmGroup
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public RenameFarmGroupView RenameFarmGroup
		{
			get { return GetValue<RenameFarmGroupView>(RenameFarmGroupProperty); }
		}
		
		#endregion		
		#region UpdateThresholdProperty
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData, AssistanceActionDataView, Lanlavik.PV.Common.Assistance.UpdateThreshold, UpdateThresholdView> UpdateThresholdProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData, AssistanceActionDataView, Lanlavik.PV.Common.Assistance.UpdateThreshold, UpdateThresholdView>("UpdateThreshold");
		
		/// <summary>
		/// Gets the concerned UpdateThreshold
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public UpdateThresholdView UpdateThreshold
		{
			get { return GetValue<UpdateThresholdView>(UpdateThresholdProperty); }
		}
		
		#endregion		
		#region UpdateActionThresholdProperty
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData, AssistanceActionDataView, Lanlavik.PV.Common.Assistance.UpdateActionThreshold, UpdateActionThresholdView> UpdateActionThresholdProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData, AssistanceActionDataView, Lanlavik.PV.Common.Assistance.UpdateActionThreshold, UpdateActionThresholdView>("UpdateActionThreshold");
		
		/// <summary>
		/// Gets the concerned UpdateActionThreshold
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public UpdateActionThresholdView UpdateActionThreshold
		{
			get { return GetValue<UpdateActionThresholdView>(UpdateActionThresholdProperty); }
		}
		
		#endregion		
		#region ActionPlotHarvestYearMismatchProperty
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData, AssistanceActionDataView, Lanlavik.PV.Common.Assistance.ActionPlotHarvestYearMismatch, ActionPlotHarvestYearMismatchView> ActionPlotHarvestYearMismatchProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData, AssistanceActionDataView, Lanlavik.PV.Common.Assistance.ActionPlotHarvestYearMismatch, ActionPlotHarvestYearMismatchView>("ActionPlotHarvestYearMismatch");
		
		/// <summary>
		/// Gets the concerned ActionPlotHarvestYearMismatch
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ActionPlotHarvestYearMismatchView ActionPlotHarvestYearMismatch
		{
			get { return GetValue<ActionPlotHarvestYearMismatchView>(ActionPlotHarvestYearMismatchProperty); }
		}
		
		#endregion		
		#region AssociatePreviousPlotProperty
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData, AssistanceActionDataView, Lanlavik.PV.Common.Assistance.AssociatePreviousPlot, AssociatePreviousPlotView> AssociatePreviousPlotProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData, AssistanceActionDataView, Lanlavik.PV.Common.Assistance.AssociatePreviousPlot, AssociatePreviousPlotView>("AssociatePreviousPlot");
		
		/// <summary>
		/// Gets the concerned AssociatePreviousPlot
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public AssociatePreviousPlotView AssociatePreviousPlot
		{
			get { return GetValue<AssociatePreviousPlotView>(AssociatePreviousPlotProperty); }
		}
		
		#endregion		
		#region DeletePhytoUseProperty
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData, AssistanceActionDataView, Lanlavik.PV.Common.Assistance.DeletePhytoUse, DeletePhytoUseView> DeletePhytoUseProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData, AssistanceActionDataView, Lanlavik.PV.Common.Assistance.DeletePhytoUse, DeletePhytoUseView>("DeletePhytoUse");
		
		/// <summary>
		/// Gets the concerned DeletePhytoUse
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public DeletePhytoUseView DeletePhytoUse
		{
			get { return GetValue<DeletePhytoUseView>(DeletePhytoUseProperty); }
		}
		
		#endregion		
		#region UpdateOldRefPhytoProperty
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData, AssistanceActionDataView, Lanlavik.PV.Common.Assistance.UpdateOldRefPhyto, UpdateOldRefPhytoView> UpdateOldRefPhytoProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Assistance.AssistanceActionData, AssistanceActionDataView, Lanlavik.PV.Common.Assistance.UpdateOldRefPhyto, UpdateOldRefPhytoView>("UpdateOldRefPhyto");
		
		/// <summary>
		/// Gets the concerned UpdateOldRefPhyto
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public UpdateOldRefPhytoView UpdateOldRefPhyto
		{
			get { return GetValue<UpdateOldRefPhytoView>(UpdateOldRefPhytoProperty); }
		}
		
		#endregion		
		#endregion
	}
}
