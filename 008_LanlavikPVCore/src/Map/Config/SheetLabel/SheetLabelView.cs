using System;
using Lanlavik.PV.Common.Map;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Config.SheetLabel
{
	public class SheetLabelView : EntityViewBase<Lanlavik.PV.Common.Map.SheetLabel>
	{
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid Id
		{
			get
			{
				return GetValue(IdProperty);
			}
			set
			{
				SetValue(IdProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? Order
		{
			get
			{
				return GetValue(OrderProperty);
			}
			set
			{
				SetValue(OrderProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? IsMovable
		{
			get
			{
				return GetValue(IsMovableProperty);
			}
			set
			{
				SetValue(IsMovableProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Map.SheetLabel, SheetLabelView> SheetLabelViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Map.SheetLabel, SheetLabelView>();

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.SheetLabel, SheetLabelView, Guid> IdProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.SheetLabel, SheetLabelView, Guid>("Id");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.SheetLabel, SheetLabelView, int?> OrderProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.SheetLabel, SheetLabelView, int?>("Order");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Map.SheetLabel, SheetLabelView, bool?> IsMovableProperty = new EntityValueProperty<Lanlavik.PV.Common.Map.SheetLabel, SheetLabelView, bool?>("IsMovable");
	}
}
