using System;
using System.ComponentModel;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.List.Operation;

namespace Lanlavik.PV.Core.Economic.Operation.InputOperationPrice
{
	/// <summary>View of class <see cref="OperationPriceV"/></summary>
	/// <remarks>Prix des opérations selon l'exploitation</remarks>
	public class OperationPriceView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Economic.Operation.OperationPrice>
	{
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView> OperationPriceViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView>();
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Guid>("Id");
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Guid> FarmGroupIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Guid>("FarmGroupId");
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, string> FarmGroupNameProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, string>("FarmGroupName");
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Guid> HarvestYearIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Guid>("HarvestYearId");
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Nullable<decimal>> HourlyPriceProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Nullable<decimal>>("HourlyPrice");
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Nullable<decimal>> SurfacePriceProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Nullable<decimal>>("SurfacePrice");
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Guid> OperationIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Guid>("OperationId");
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, string> CategoryNameProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, string>("CategoryName");
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, string> OperationNameProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, string>("OperationName");

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Guid> EconomicItemIdProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Guid>("EconomicItemId");
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Nullable<bool>> PieceWorkPayementProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Nullable<bool>>("PieceWorkPayement");
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, string> PieceWorkUnitProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, string>("PieceWorkUnit");
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Nullable<decimal>> PieceWorkPriceProperty = new EntityValueProperty<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Nullable<decimal>>("PieceWorkPrice");
        static OperationPriceView()
        {
			
			SurfacePriceProperty.MinValue = 0;
			HourlyPriceProperty.MinValue = 0;
			PieceWorkPayementProperty.Changing += PieceWorkPayementProperty_Changing;
			PieceWorkPayementProperty.Changed += PieceWorkPayementProperty_Changed;
		}
		
		private static void PieceWorkPayementProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Nullable<bool>> e)
		{
            if ((e.CurrentValue == false))
            {
                e.EntityView.PieceWorkPrice = default(decimal?);
                e.EntityView.PieceWorkUnit = string.Empty;
                e.EntityView.CheckBusinessResult(ServiceProviderHelper<IInputOperationPriceService>.Instance.DeletePieceWorkQuantities(e.EntityView.OperationId));
            }
		}
		
		private static void PieceWorkPayementProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Lanlavik.PV.Common.Economic.Operation.OperationPrice, OperationPriceView, System.Nullable<bool>> e)
		{
			if (e.ProposedValue != null
			    && e.ProposedValue == false)
			{
				var operationWS = new Lanlavik.PV.Common.List.Operation.Operation { Id = e.EntityView.OperationId, Name = e.EntityView.OperationName };
				var result = ServiceProviderHelper<IInputOperationPriceService>.Instance.CheckIsUsed(operationWS);
				e.EntityView.CheckBusinessResult(result);
				if (result.Value && Windows.DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Economic.Operation.InputOperationPriceForm.PieceWorkDisableWarning"), System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
				{
					e.CancelValue = true;
				}
			}
		}
		
		[DependOnAttribute("PieceWorkPayement")]
		public Rights.RightType PieceWorkCellOverrideType
		{
			get
			{
				if (this.PieceWorkPayement.HasValue)
				{
					if (this.PieceWorkPayement.Value == true)
					{
						return Rights.RightType.Write;
					}
					else
					{
						return Rights.RightType.ReadOnly;
					}
				}
				else
				{
					return Rights.RightType.ReadOnly;
				}
			}
		}
		
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid Id
		{
			get
			{
				return GetValue<System.Guid>(IdProperty);
			}
			set
			{
				SetValue<System.Guid>(IdProperty, value);
			}
		}
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid FarmGroupId
		{
			get
			{
				return GetValue<System.Guid>(FarmGroupIdProperty);
			}
			set
			{
				SetValue<System.Guid>(FarmGroupIdProperty, value);
			}
		}
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string FarmGroupName
		{
			get
			{
				return GetValue<string>(FarmGroupNameProperty);
			}
			set
			{
				SetValue<string>(FarmGroupNameProperty, value);
			}
		}
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid HarvestYearId
		{
			get
			{
				return GetValue<System.Guid>(HarvestYearIdProperty);
			}
			set
			{
				SetValue<System.Guid>(HarvestYearIdProperty, value);
			}
		}
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> HourlyPrice
		{
			get
			{
				return GetValue<System.Nullable<decimal>>(HourlyPriceProperty);
			}
			set
			{
				SetValue<System.Nullable<decimal>>(HourlyPriceProperty, value);
			}
		}
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> SurfacePrice
		{
			get
			{
				return GetValue<System.Nullable<decimal>>(SurfacePriceProperty);
			}
			set
			{
				SetValue<System.Nullable<decimal>>(SurfacePriceProperty, value);
			}
		}
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid OperationId
		{
			get
			{
				return GetValue<System.Guid>(OperationIdProperty);
			}
			set
			{
				SetValue<System.Guid>(OperationIdProperty, value);
			}
		}
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string CategoryName
		{
			get
			{
				return GetValue<string>(CategoryNameProperty);
			}
			set
			{
				SetValue<string>(CategoryNameProperty, value);
			}
		}
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string OperationName
		{
			get
			{
				return GetValue<string>(OperationNameProperty);
			}
			set
			{
				SetValue<string>(OperationNameProperty, value);
			}
		}

        [System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid EconomicItemId
		{
			get
			{
				return GetValue<System.Guid>(EconomicItemIdProperty);
			}
			set
			{
				SetValue<System.Guid>(EconomicItemIdProperty, value);
			}
		}
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<bool> PieceWorkPayement
		{
			get
			{
				return GetValue<System.Nullable<bool>>(PieceWorkPayementProperty);
			}
			set
			{
				SetValue<System.Nullable<bool>>(PieceWorkPayementProperty, value);
			}
		}
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string PieceWorkUnit
		{
			get
			{
				return GetValue<string>(PieceWorkUnitProperty);
			}
			set
			{
				SetValue<string>(PieceWorkUnitProperty, value);
			}
		}
		
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<decimal> PieceWorkPrice
		{
			get
			{
				return GetValue<System.Nullable<decimal>>(PieceWorkPriceProperty);
			}
			set
			{
				SetValue<System.Nullable<decimal>>(PieceWorkPriceProperty, value);
			}
		}
	}
}
